/*
 * Gathers the Dataverse calls the add-in makes behind one contract. These cover discovery and
 * environment checks, queries for projects, tasks, assignments, sprints, buckets and dependencies,
 * and config records keyed by project and key. They also cover metadata, roles, currency, cost
 * rates, custom API calls, and bulk delete or update with progress. Both an IOrganizationService
 * and a ServiceClient are settable properties, and several lookups come in paired sync and async
 * forms.
 */
using Microsoft.Office.Interop.MSProject;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.PowerPlatform.Dataverse.Client.Model;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json.Linq;
using System;
using Veltebex.AddIn.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Veltebex.AddIn.Interfaces
{
    public interface IDataverseService
    {
        IOrganizationService OrgService { get; set; }
        ServiceClient ServiceClient { get; set; }

        bool EnvironmentHasVeltebex(string environmentId);
        DiscoverOrganizationsResult GetDiscoveryInformation();
        EntityCollection GetExternalSystems(string environmentId);
        JObject GetProjectList(string environmentId);
        /// <summary>
        /// Unlike the other Get methods, this one accepts a CancellationToken, and it takes the
        /// project id as a string rather than a Guid.
        /// </summary>
        Task<EntityCollection> GetApprovedTimesheetData(string VeltebexProjectId, CancellationToken cancellationToken);
        /// <summary>
        /// ActiveProjects defaults to true, so a call with no argument asks only for active
        /// projects.
        /// </summary>
        Task<EntityCollection> GetProjects(bool ActiveProjects = true);
        Task<EntityCollection> GetBookableResources();
        Task<EntityCollection> GetEnterpriseCalendars(List<string> EnterpriseCalendarNames);
        Task<EntityCollection> GetCalendarExceptions(string BookableResourceGuids = "");
        Task<bool> IsProjectLinked(Guid VeltebexProjectId);
        Task<EntityCollection> GetExternalProjectsById(Guid VeltebexProjectId);
        Task<EntityCollection> GetSprintsByProject(Guid VeltebexProjectId);
        Task<EntityCollection> GetBucketsByProject(Guid VeltebexProjectId);
        Task<EntityCollection> GetTaskDependenciesByProject(Guid VeltebexProjectId);
        Entity GetProjectInfo(string ExternalProjectIdentifier);
        Entity GetOrganizationInfo();
        Task<EntityCollection> GetProjectTasks(Guid VeltebexProjectId);
        Task<EntityCollection> GetResourceAssignments(Guid VeltebexProjectId);
        /// <summary>
        /// This one and GetProjectDesktopConfigSync take identical arguments, one returning a Task
        /// and the other blocking.
        /// </summary>
        Task<EntityCollection> GetProjectDesktopConfig(string VeltebexProjectId, string ProjectDesktopId, string key);
        EntityCollection GetProjectDesktopConfigSync(string VeltebexProjectId, string ProjectDesktopId, string key);
        Task<bool> LinkProject(Guid VeltebexProjectId, string ProjectId, Project project);
        Task<Guid> CreateProjectDesktopConfig(string VeltebexProjectId, string ProjectDesktopId, string key, string value);
        Task UpdateProjectDesktopConfig(Guid ProjectDesktopConfigId, string key, string value);
        /// <summary>
        /// Each config reader returns a Tuple pairing the value as T with a string, while
        /// SaveConfig&lt;T&gt; takes a Guid Id to write by.
        /// </summary>
        Tuple<T, string> GetConfigSync<T>(string key);
        Task<Tuple<T, string>> GetConfig<T>(string key);
        Task SaveConfig<T>(Guid Id, string key, T value);
        Task<EntityMetadata> GetEntityAttributeData(string EntityInternalName);
        /// <summary>
        /// The fallback is passed as a string even though the result is typed T.
        /// </summary>
        Task<T> GetVeltebexConfigSetting<T>(string ConfigName, string Default);
        Task<EntityCollection> GetAssignedSecurityRoles();
        /// <summary>
        /// IEnvironmentService has a method of the same name that takes an explicit ServiceClient;
        /// this one takes none.
        /// </summary>
        Task<Tuple<bool, string>> CheckIfEnvironmentHasVeltebex();
        EntityReference WhoAmI();
        Entity GetSystemUserInfo(Guid userId);
        EntityReference GetProjectReference(string ProjectId);
        string GetOrganizationURL();
        Task<OrganizationResponse> InvokeCustomApi(string CustomApi, ParameterCollection Inputs);
        Task<EntityCollection> GetCostRatesByResourceIds(List<string> ResourceIds);
        Task<EntityCollection> GetCurrencyForProject(string VeltebexProjectId);
        Task<EntityCollection> GetCurrencyForOrganization();
        Task<Entity> GetProjectByIdAsync(Guid VeltebexProjectId, ColumnSet columnSet);
        Task<EntityCollection> GetExternalTasksById(Guid VeltebexProjectId);
        /// <summary>
        /// DeleteTasksAsync reports through IProgress&lt;LoadingInput&gt; but has no
        /// CancellationToken, unlike the two bulk helpers below.
        /// </summary>
        Task DeleteTasksAsync(Guid veltebexProjectId, IProgress<LoadingInput> formUpdater);
        /// <summary>
        /// The entities to delete come from a factory, so the fetch runs inside the helper, and a
        /// default token can never be cancelled.
        /// </summary>
        Task DeleteEntitiesAsync(Func<Task<EntityCollection>> getEntitiesFunc, IProgress<LoadingInput> progressUpdater, string loadingMessage, CancellationToken cancellationToken = default);
        /// <summary>
        /// UpdateEntitiesAsync takes a list that is already built, instead of a factory.
        /// </summary>
        Task UpdateEntitiesAsync(List<Entity> entities, IProgress<LoadingInput> progressUpdater, string loadingMessage, CancellationToken cancellationToken = default);
    }
}
