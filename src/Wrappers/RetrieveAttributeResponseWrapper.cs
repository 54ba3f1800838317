/*
 * Organization response whose AttributeMetadata property is typed as AttributeMetadataWrapper,
 * hiding the base member, and which uses the SDK's contract namespace.
 */
using Microsoft.Xrm.Sdk;
using System.Runtime.Serialization;

namespace Veltebex.AddIn.Wrappers
{
    [DataContract(Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    public class RetrieveAttributeResponseWrapper : OrganizationResponse
    {
        private AttributeMetadataWrapper _metadata;   
        public new AttributeMetadataWrapper AttributeMetadata
        {
            get
            {
                return this._metadata;
            }
            set
            {
                this._metadata = value;
            }
        }
    }
}
