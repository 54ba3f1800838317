/*
 * Logical names of the sensei_externalproject entity, whose attributes include project, external
 * system, identifier, primary flag, URL and last sync date.
 */
namespace Veltebex.AddIn.Models
{
    public class ExternalProject
    {
        /// <summary>
        /// An alias string, separate from the logical name below.
        /// </summary>
        public const string EntityAlias = "ExternalProject";

        public const string InternalName = "sensei_externalproject";
        public const string Id = "sensei_externalprojectid";
        public const string Name = "sensei_name";
        public const string Project = "sensei_project";
        public const string ExternalSystem = "sensei_externalsystem";
        public const string ExternalProjectIdentifier = "sensei_externalprojectidentifier";
        public const string IsPrimary = "sensei_isprimary";
        public const string Url = "sensei_url";
        public const string LastSyncDate = "sensei_lastsyncdate";
    }
}
