/*
 * Decides whether the current user may connect, publish, link or unlink a project, and returns an
 * integer status code. Configuration and assigned security roles are fetched once and cached in
 * public fields. CanLink and CanUnlink load both first, then run the feature-flag check, the
 * record and privilege checks and the role check concurrently, and report the first failure in a
 * fixed order. Record access is checked with RetrievePrincipalAccess, named privileges with
 * RetrieveUserPrivilegeByPrivilegeName, and role membership by matching parent root role ids
 * against the cached roles.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Veltebex.AddIn.Services
{
    public class SecurityValidationService : ISecurityValidationService
    {
        public IDataverseService Service;
        public ProjectDesktopConfigSetting ProjectDesktopConfig;
        /// <summary>
        /// Filled by LoadRoles and read by DoesUserHaveRole without loading, so LoadRoles must
        /// complete before CheckRole runs; CanLink and CanUnlink ensure this.
        /// </summary>
        public EntityCollection Roles;
        /// <summary>
        /// Privilege names passed to HasPrivilege; ValidateUserPermissions requires the user to
        /// hold all six.
        /// </summary>
        const string prvDeletesensei_projectdesktop_project = "prvDeletesensei_projectdesktop_project";
        const string prvCreatesensei_projectdesktop_project = "prvCreatesensei_projectdesktop_project";
        const string prvWritesensei_projectdesktop_project = "prvWritesensei_projectdesktop_project";
        const string prvDeletesensei_externalproject = "prvDeletesensei_externalproject";
        const string prvCreatesensei_externalproject = "prvCreatesensei_externalproject";
        const string prvWritesensei_externalproject = "prvWritesensei_externalproject";
        /// <summary>
        /// Status codes returned by the Can* methods: zero means allowed, and any other value names
        /// the first check that failed.
        /// </summary>
        public int OPERATION_OK = 0;
        public int OPERATION_ERROR = 1;
        public int OPERATION_ERROR_ENABLED_FLAG_OFF = 2;
        public int OPERATION_ERROR_NO_WRITE_ACCESS = 3;
        public int OPERATION_ERROR_NO_SECURITY_ROLE = 4;
        public int OPERATION_ERROR_MISSING_PROJECT_DESKTOP_ACCESS = 5;
        public int OPERATION_ERROR_MISSING_EXTERNAL_PROJECT_ACCESS = 6;
        public SecurityValidationService(IDataverseService DataverseService)
        {
            this.Service = DataverseService;
        }
        /// <summary>
        /// Fetched under the key "projectDesktopConfig" only while the field is null, so later
        /// calls reuse the cached settings.
        /// </summary>
        public async Task LoadSettings()
        {
            if (this.ProjectDesktopConfig == null)
            {
                this.ProjectDesktopConfig = await this.Service.GetVeltebexConfigSetting<ProjectDesktopConfigSetting>("projectDesktopConfig", ProjectDesktopConfigSettingDefault.Default);
            }
        }

        /// <summary>
        /// Fetched only while the field is null, so the role list is read once per service
        /// instance.
        /// </summary>
        public async Task LoadRoles()
        {
            if (this.Roles == null)
            {
                this.Roles = await this.Service.GetAssignedSecurityRoles();
            }
        }
        public bool HasPrivilege(Guid systemUserId, string privilegeName)
        {
            var request = new RetrieveUserPrivilegeByPrivilegeNameRequest
            {
                PrivilegeName = privilegeName,
                UserId = systemUserId
            };

            var response = (RetrieveUserPrivilegeByPrivilegeNameResponse)this.Service.OrgService.Execute(request);
            // An empty RolePrivileges array means no assigned role grants the privilege; one or
            // more entries means the user has it.
            return response.RolePrivileges.Length != 0;
        }
        public bool CheckRecordPrivilege(EntityReference erfPrincipal, EntityReference erfRecord, AccessRights accessType)
        {
            try
            {
                if (erfPrincipal != null && erfRecord != null)
                {
                    RetrievePrincipalAccessRequest request = new RetrievePrincipalAccessRequest
                    {
                        Principal = erfPrincipal,
                        Target = erfRecord
                    };

                    var response = (RetrievePrincipalAccessResponse)this.Service.OrgService.Execute(request);
                    if (response != null)
                    {
                        if (response.AccessRights.ToString() != string.Empty)
                        {
                            // Mask test that requires every bit of accessType. For example,
                            // granted Read|Write with Write requested masks to Write, which gives
                            // true; granted Read alone masks to none, which gives false.
                            if ((response.AccessRights & accessType) == accessType)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException("SecurityValidationService", "CheckRecordPrivilege", ex);
                // Service failures are logged and rethrown, so callers see the exception rather
                // than a false result.
                throw;
            }
            // Reached when either reference is null, the response is null, or a requested right is
            // missing.
            return false;
        }
        public async Task<int> CanConnect()
        {
            // check that feature has been enabled
            if (this.ProjectDesktopConfig == null)
            {
                await this.LoadSettings();
            }
            // Only an explicit Enabled of false blocks. A null configuration after loading passes
            // the check.
            if (this.ProjectDesktopConfig != null && !this.ProjectDesktopConfig.Enabled)
            {
                return OPERATION_ERROR_ENABLED_FLAG_OFF;
            }
            return OPERATION_OK;
        }
        /// <summary>
        /// A null or empty role list gives NO_SECURITY_ROLE, so an empty configured list denies
        /// access. For example, roles {A, B} where the user holds only B gives OPERATION_OK.
        /// </summary>
        public int CheckRole(string[] roles)
        {
            // Check user has at least one of the specified security roles
            if (roles != null && roles.Length > 0)
            {
                bool hasRole = false;
                foreach (var role in roles)
                {
                    if (this.DoesUserHaveRole(role))
                    {
                        hasRole = true;
                    }
                }
                // return OK
                if (hasRole == true)
                {
                    return OPERATION_OK;
                }
                return OPERATION_ERROR_NO_SECURITY_ROLE;
            }
            return OPERATION_ERROR_NO_SECURITY_ROLE;
        }
        public async Task<int> CanPublish(string ProjectId)
        {
            if (await this.CanConnect() != OPERATION_OK)
            {
                // Any CanConnect failure is reported as ENABLED_FLAG_OFF, whatever code CanConnect
                // returned.
                return OPERATION_ERROR_ENABLED_FLAG_OFF;
            }
            // Publishing needs only record write access. Neither roles nor named privileges are
            // checked here.
            if (!this.DoesUserHaveWrite(ProjectId))
            {
                return OPERATION_ERROR_NO_WRITE_ACCESS;
            }
            return OPERATION_OK;
        }

        public async Task<int> CanLink(string VeltebexProjectId)
        {
            // Both loads must finish first, because the Task.Run lambdas read ProjectDesktopConfig
            // and CheckRole reads Roles.
            await Task.WhenAll(this.LoadSettings(), this.LoadRoles());

            // Execute all three checks in parallel and wait for results
            var canConnectAsync = this.CanConnect();
            var validationAsync = Task.Run(() => this.ValidateUserPermissions(VeltebexProjectId));
            var checkRolesAsync = Task.Run(() => this.CheckRole(this.ProjectDesktopConfig.LinkSecurityRoles));

            // All three checks run to completion even if one fails, and an exception thrown by any
            // of them surfaces at this await.
            await Task.WhenAll(canConnectAsync, validationAsync, checkRolesAsync);

            // Return the first error encountered, or OK if all pass
            if (canConnectAsync.Result != OPERATION_OK)
            {
                // Results are checked in the order flag, permissions, roles. For example, if both
                // the permissions and the roles fail, the permission code is returned.
                return canConnectAsync.Result;
            }

            if (validationAsync.Result != OPERATION_OK)
            {
                return validationAsync.Result;
            }
            if (checkRolesAsync.Result != OPERATION_OK)
            {
                return checkRolesAsync.Result;
            }
            return OPERATION_OK;
        }
        /// <summary>
        /// Same flow as CanLink, but the role check uses UnlinkSecurityRoles.
        /// </summary>
        public async Task<int> CanUnlink(string VeltebexProjectId)
        {
            await Task.WhenAll(this.LoadSettings(), this.LoadRoles());

            // Execute all three checks in parallel and wait for results
            var canConnectAsync = this.CanConnect();
            var validationAsync = Task.Run(() => this.ValidateUserPermissions(VeltebexProjectId));
            var checkRolesAsync = Task.Run(() => this.CheckRole(this.ProjectDesktopConfig.UnlinkSecurityRoles));

            await Task.WhenAll(canConnectAsync, validationAsync, checkRolesAsync);

            // Return the first error encountered, or OK if all pass
            if (canConnectAsync.Result != OPERATION_OK)
            {
                return canConnectAsync.Result;
            }

            if (validationAsync.Result != OPERATION_OK)
            {
                return validationAsync.Result;
            }
            if (checkRolesAsync.Result != OPERATION_OK)
            {
                return checkRolesAsync.Result;
            }
            return OPERATION_OK;
        }
        /// <summary>
        /// Checks record write access first, then the three project-desktop privileges, then the
        /// three external-project privileges. The &amp;&amp; short-circuits, so a missing privilege
        /// skips the remaining calls. For example, write and desktop pass but external Create is
        /// missing, which gives 6.
        /// </summary>
        public int ValidateUserPermissions(string VeltebexProjectId)
        {
            var erfUser = this.Service.WhoAmI();
            var erfVeltebexProject = this.Service.GetProjectReference(VeltebexProjectId);
            if (this.CheckRecordPrivilege(erfUser, erfVeltebexProject, AccessRights.WriteAccess) == true)
            {
                if (this.HasPrivilege(erfUser.Id, prvDeletesensei_projectdesktop_project) &&
                    this.HasPrivilege(erfUser.Id, prvCreatesensei_projectdesktop_project) &&
                    this.HasPrivilege(erfUser.Id, prvWritesensei_projectdesktop_project))
                {
                    if (this.HasPrivilege(erfUser.Id, prvDeletesensei_externalproject) &&
                        this.HasPrivilege(erfUser.Id, prvCreatesensei_externalproject) &&
                        this.HasPrivilege(erfUser.Id, prvWritesensei_externalproject))
                    {
                        return OPERATION_OK;
                    }
                    return OPERATION_ERROR_MISSING_EXTERNAL_PROJECT_ACCESS;
                }
                return OPERATION_ERROR_MISSING_PROJECT_DESKTOP_ACCESS;
            }
            return OPERATION_ERROR_NO_WRITE_ACCESS;
        }

        /// <summary>
        /// Looks up the current user and the project, then returns only the record write check.
        /// </summary>
        public bool DoesUserHaveWrite(string ProjectId)
        {
            var erfUser = this.Service.WhoAmI();
            var erfProject = this.Service.GetProjectReference(ProjectId);

            return this.CheckRecordPrivilege(erfUser, erfProject, AccessRights.WriteAccess);
        }

        public bool DoesUserHaveRole(string RoleId)
        {
            try
            {
                // Compares the Id of each role's aliased Role.parentrootroleid EntityReference, as
                // Guid.ToString text (lowercase with hyphens), against RoleId by exact string
                // equality. An empty collection gives false.
                return this.Roles.Entities.Count > 0 ? this.Roles.Entities.Any(role => (role.GetAttributeValue<AliasedValue>("Role.parentrootroleid").Value as EntityReference).Id.ToString() == RoleId) : false;
            }
            catch (Exception ex)
            {
                // Errors such as a role row without the aliased attribute are logged and rethrown
                // to the role check.
                ApplicationInsights.TrackException("SecurityValidationService", "DoesUserHaveRole", ex);
                throw;
            }
        }
    }
}
