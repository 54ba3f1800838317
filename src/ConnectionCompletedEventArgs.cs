/*
 * Holds an environment id and name and a project id and name as four settable strings, with no
 * behaviour of its own.
 */
using System.Drawing.Printing;

namespace Veltebex.AddIn
{
    public class ConnectionCompletedEventArgs
    {
        public string EnvironmentId { get; set; }
        public string EnvironmentName { get; set; }
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
    }
}
