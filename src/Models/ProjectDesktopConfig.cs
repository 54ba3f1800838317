/*
 * Logical names of the sensei_projectdesktop_config entity. Its attributes store a key and a value
 * together with a project id and a project desktop id.
 */
namespace Veltebex.AddIn.Models
{
    public class ProjectDesktopConfig
    {
        public const string InternalName = "sensei_projectdesktop_config";
        public const string Id = "sensei_projectdesktop_configid";
        public const string Key = "sensei_key";
        public const string Value = "sensei_value";
        public const string VeltebexProjectId = "sensei_projectid";
        public const string ProjectDesktopId = "sensei_projectdesktopid";
    }
}
