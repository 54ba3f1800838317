/*
 * Logical names for the systemuserroles entity between users and roles, plus the
 * systemuserroles_association name.
 */
namespace Veltebex.AddIn.Models
{
    public class SystemUserRoles
    {
        public const string InternalName = "systemuserroles";
        public const string Id = "systemuserroleid";
        public const string RoleId = "roleid";
        public const string SystemUserId = "systemuserid";
        public const string Association = "systemuserroles_association";

    }
}
