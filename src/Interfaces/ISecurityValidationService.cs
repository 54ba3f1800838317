/*
 * Declares async loading of settings and roles, plus checks of privileges, roles and project
 * permissions. CheckRole, CanPublish, CanLink, CanUnlink and ValidateUserPermissions return int,
 * while the other checks return bool.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using System;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    public interface ISecurityValidationService
    {
        Task LoadSettings();
        Task LoadRoles();
        bool HasPrivilege(Guid systemUserId, string privilegeName);
        /// <summary>
        /// AccessRights comes from the Crm SDK messages and picks which access type is checked on
        /// the record for the principal.
        /// </summary>
        bool CheckRecordPrivilege(EntityReference erfPrincipal, EntityReference erfRecord, AccessRights accessType);
        int CheckRole(string[] roles);
        Task<int> CanPublish(string ProjectId);
        Task<int> CanLink(string VeltebexProjectId);
        Task<int> CanUnlink(string VeltebexProjectId);
        int ValidateUserPermissions(string VeltebexProjectId);
        bool DoesUserHaveWrite(string ProjectId);
        bool DoesUserHaveRole(string RoleId);
    }
}
