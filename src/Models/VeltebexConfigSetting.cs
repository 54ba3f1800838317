/*
 * Logical names of the sensei_senseiconfigsettings entity, which stores named values in name and
 * value attributes.
 */
namespace Veltebex.AddIn.Models
{
    public class VeltebexConfigSetting
    {
        public const string InternalName = "sensei_senseiconfigsettings";
        public const string Id = "sensei_senseiconfigsettingsid";
        public const string Name = "sensei_name";
        public const string Value = "sensei_value";
    }
}
