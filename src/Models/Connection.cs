using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Represents a default Dataverse connection based on the current user login UI
    /// </summary>
    [DataContract]
    public class Connection
    {
        /// <summary>
        /// The EnvironmentId of the Dataverse Organisation for a string based connection
        /// </summary>
        [DataMember(Name = "EnvironmentId")]
        public string EnvironmentId;

        /// <summary>
        /// The Connection String of the Dataverse Organisation for a string based connection
        /// </summary>
        [DataMember(Name = "ConnectionString")]
        public string ConnectionString;

    }
}
