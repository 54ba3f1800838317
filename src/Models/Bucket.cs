using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Holds the Dataverse logical names of the bucket table and its columns as constants, so that
    /// query and attribute code shares one spelling of each name.
    /// </summary>
    public class Bucket
    {
        /// <summary>
        /// The Entity alias prefix when linking to other entities and no table alias exists.
        /// </summary>
        public const string EntityAlias = "Bucket";

        /// <summary>
        /// The Entity namespace
        /// </summary>
        public const string InternalName = "sensei_bucket";

        /// <summary>
        /// The Id field namespace
        /// </summary>
        public const string Id = "sensei_bucketid";
        /// <summary>
        /// The Name field namespace
        /// </summary>
        public const string Name = "sensei_name";
        public const string Description = "sensei_description";
        /// <summary>
        /// The FieldLock namespace.
        /// </summary>
        public const string FieldLock = "sensei_fieldlock";
        /// <summary>
        /// The Project namespace.
        /// </summary>
        public const string Project = "sensei_project";

        /// <summary>
        /// These logical names must match the table schema exactly, just like the names above.
        /// </summary>
        public const string ExternalId = "sensei_externalid";
        public const string Order = "sensei_order";
    }
}
