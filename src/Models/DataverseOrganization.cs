using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;
using System.Net.Http;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Represents a Dataverse Organisation together with its service client
    /// </summary>
    public class DataverseOrganization : EnvironmentListItem
    {
        /// <summary>
        /// Reference to the web client associated with the customer instance
        /// </summary>
        public ServiceClient ServiceClient { get; set; }
    }
}
