using System.Runtime.InteropServices;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    ///     COM-visible result class for Excel VBA interop
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AutomationPublishResult
    {
        /// <summary>
        ///     Indicates if the publish operation was successful
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        ///     The path to the temporary project file
        /// </summary>
        public string ProjectPath { get; set; }
        /// <summary>
        ///     Any error message encountered
        /// </summary>
        public string Error { get; set; }
        /// <summary>
        ///     Any log entries collected during the operation
        /// </summary>
        public string[] Logs { get; set; }
        /// <summary>
        ///     The resource configuration used for the publish operation expressed as JSON
        /// </summary>
        public string ResourceConfig { get; set; }
    }

}
