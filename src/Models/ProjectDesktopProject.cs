/*
 * Logical names of the sensei_projectdesktop_project entity: its id, its name and a separate key
 * attribute.
 */
namespace Veltebex.AddIn.Models
{
    public class ProjectDesktopProject
    {
        public const string InternalName = "sensei_projectdesktop_project";
        public const string Id = "sensei_projectdesktop_projectid";
        public const string Name = "sensei_name";
        public const string ProjectDesktopProjectID = "sensei_projectdesktop_projectid_key";
    }
}
