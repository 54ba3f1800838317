using Newtonsoft.Json;
using System;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Represents a Dataverse Environment shown in the environment list
    /// </summary>
    public class EnvironmentListItem
    {
        /// <summary>
        /// The friendly name of the Dataverse organisation
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The URL of the Dataverse organisation
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// The environment Id of the organisation (specific to B2B)
        /// </summary>
        public string EnvironmentId { get; set; }
        /// <summary>
        /// The class should be selectable as there are restrictions around B2B.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Version of the current build for first-time login
        /// </summary>
        public string Version { get; set; }
    }
}
