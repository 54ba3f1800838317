/*
 * Logical names of the role entity, its id and its parent root role id, plus an alias.
 */
namespace Veltebex.AddIn.Models
{
    public class Role
    {
        public const string EntityAlias = "Role";

        public const string InternalName = "role";
        public const string Id = "roleid";
        public const string ParentRootRoleId = "parentrootroleid";
    }
}
