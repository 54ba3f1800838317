/*
 * Attribute metadata that keeps its own attribute type and date-time behavior in fields, hiding
 * the base properties of the same name and sharing the SDK's data contract namespace.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using System.Runtime.Serialization;

namespace Veltebex.AddIn.Wrappers
{
    [DataContract(Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    public class AttributeMetadataWrapper : AttributeMetadata
    {
        private AttributeTypeCode? _attributeTypeCode;
        private DateTimeBehavior _dateTimeBehavior;

        public AttributeMetadataWrapper(MetadataBase metadata)
        {
            try
            {
                // If metadata is a plain AttributeMetadata, this cast throws and the catch block
                // reads it as the base type instead. A null metadata leaves both fields null.
                this._attributeTypeCode = ((AttributeMetadataWrapper)metadata)?.AttributeType;
                this._dateTimeBehavior = ((AttributeMetadataWrapper)metadata)?.DateTimeBehavior;
            }
            catch
            {
                // A date-time behavior is only copied from date-time attribute metadata; for other
                // kinds it stays null.
                this._attributeTypeCode = ((AttributeMetadata)metadata)?.AttributeType;
                DateTimeAttributeMetadata dateTimeAttributeMetadata = metadata as DateTimeAttributeMetadata;
                if (dateTimeAttributeMetadata != null)
                {
                    this._dateTimeBehavior = dateTimeAttributeMetadata.DateTimeBehavior;
                }
            }
        }

        /// <summary>
        /// Because of new, code that sees this object as AttributeMetadata reads the base property,
        /// not this field.
        /// </summary>
        public new AttributeTypeCode? AttributeType
        {
            get
            {
                return this._attributeTypeCode;
            }
            set
            {
                this._attributeTypeCode = value;
            }
        }

        public new DateTimeBehavior DateTimeBehavior
        {
            get
            {
                return this._dateTimeBehavior;
            }
            set
            {
                this._dateTimeBehavior = value;
            }
        }
    }
}
