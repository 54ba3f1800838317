/*
 * Holds a FieldMapping together with Dataverse AttributeMetadata, so both travel as one object.
 */
using Microsoft.Xrm.Sdk.Metadata;

namespace Veltebex.AddIn.Models
{
    public class CustomFieldMapping
    {
        public FieldMapping FieldMapping { get; set; }
        public AttributeMetadata AttributeMetadata { get; set; }
    }
}
