/*
 * Logical names of the sensei_externalsystem entity with its name and icon URL attributes, plus an
 * alias string.
 */
namespace Veltebex.AddIn.Models
{
    public class ExternalSystem
    {
        public const string EntityAlias = "ExternalSystem";

        public const string InternalName = "sensei_externalsystem";
        public const string Id = "sensei_externalsystemid";
        public const string Name = "sensei_name";
        public const string IconUrl = "sensei_iconurl";
    }
}
