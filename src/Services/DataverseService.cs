/*
 * Wraps Dataverse access for an MS Project add-in. Each public method builds a QueryExpression, a
 * FetchXML string or an organization request and runs it through the ServiceClient or OrgService
 * property, which callers must assign before use. Per-project settings live as JSON strings in
 * sensei_projectdesktop_config rows, matched on two document properties of the active project and
 * a key, and pass through DataContractJsonSerializer in SaveConfig and Deserialize. LinkProject,
 * DeleteTasksAsync and the bulk update and delete helpers chain several of these calls, running
 * independent requests in parallel. A separate discovery path fills the tenant, user name and
 * environment list, and GetEnvironmentServiceClient builds one cached connection per environment
 * from them.
 */
#pragma warning disable CA1416 // Validate platform compatibility

using System;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.Serialization.Json;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Messages;
using System.Linq;
using System.Collections.Generic;
using Microsoft.PowerPlatform.Dataverse.Client.Auth;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.PowerPlatform.Dataverse.Client.Model;
using Microsoft.Crm.Sdk.Messages;
using Veltebex.AddIn.Utils;
using Forms = System.Windows.Forms;
using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Metadata;
using System.Net.Http;
using Veltebex.AddIn.Models;
using System.Text;
using Newtonsoft.Json.Linq;
using Veltebex.AddIn.Interfaces;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using System.Threading;
using Veltebex.Properties;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// Talks to the Dataverse
    /// </summary>
    public class DataverseService : IDataverseService
    {

        /// <summary>
        /// Client application id, used both for the interactive discovery sign-in and in every
        /// per-environment connection string, so both flows authenticate as the same app.
        /// </summary>
        readonly string AppId = "<your-app-id>";
        /// <summary>
        /// Sign-in hint for discovery. GetDiscoveryInformation overwrites it with the account that
        /// actually signed in, and GetEnvironmentServiceClient then puts it in each connection
        /// string, so later connections use the same account.
        /// </summary>
        string Username = "user@tenant.example";
        /// <summary>
        /// Authority passed to the discovery call. The organizations endpoint accepts work or
        /// school accounts from any tenant rather than one fixed tenant.
        /// </summary>
        const string Authority = "https://login.microsoftonline.com/organizations";
        /// <summary>
        /// Redirect URI for the sign-in. It is sent to discovery and also written into each
        /// environment connection string, so both flows present the same value.
        /// </summary>
        readonly Uri RedirectURI = new Uri("https://login.microsoftonline.com/common/oauth2/nativeclient");
        readonly Uri GlobalDiscoURI = new Uri("https://globaldisco.crm.dynamics.com/api/discovery/v2.0/Instances");
        /// <summary>
        /// Connections keyed by environment id, filled lazily by GetEnvironmentServiceClient. The
        /// shown code only ever adds entries, so each environment is connected once per service
        /// instance and the client is reused afterwards.
        /// </summary>
        readonly Dictionary<string, ServiceClient> serviceClients = new Dictionary<string, ServiceClient>();


        /// <summary>
        /// Tenant of the signed-in account, filled by GetDiscoveryInformation from the discovered
        /// account.
        /// </summary>
        string _tenantId;
        /// <summary>
        /// Environment list from the last discovery. GetEnvironmentServiceClient looks environment
        /// ids up here, so GetDiscoveryInformation must have run before any per-environment call.
        /// </summary>
        OrganizationDetailCollection _environments;
        readonly IOrganizationService _service;
        readonly ServiceClient _serviceClient;

        /// <summary>
        /// Synchronous organization service. Methods that use it either block the caller or wrap
        /// the call in Task.Run, so this must be assigned before any of them runs.
        /// </summary>
        public IOrganizationService OrgService { get; set; }
        /// <summary>
        /// Main connection for the async SDK calls, FetchXML paging, recommended parallelism and
        /// the bulk update and delete helpers. It is not created in this class, so whoever
        /// constructs the service has to set it.
        /// </summary>
        public ServiceClient ServiceClient { get; set; }
        /// <summary>
        /// Sets nothing, so OrgService, ServiceClient and UriString all start as null.
        /// </summary>
        public DataverseService() { }

        /// <summary>
        /// Gets our URL for our environment
        /// </summary>
        public string UriString { get; set; }

        /// <summary>
        /// Fire away custom API calls
        /// </summary>
        /// <param name="CustomApi">The name of the API call</param>
        /// <param name="Inputs">The input parameters as a ParameterCollection</param>
        /// <returns></returns>
        public async Task<OrganizationResponse> InvokeCustomApi(string CustomApi, ParameterCollection Inputs)
        {
            try
            {
                // The request name is the custom API's unique message name. Each input pair is
                // then copied into the request's own parameter collection. An empty collection
                // still sends the request, just without parameters.
                OrganizationRequest request = new OrganizationRequest(CustomApi);

                foreach (KeyValuePair<string, object> param in Inputs)
                {
                    request.Parameters.Add(param.Key, param.Value);
                }

                // Awaited inside the try so that a server fault raised by ExecuteAsync reaches the
                // catch below and is reported before it propagates.
                return await ServiceClient.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                // Reported through ExceptionHandlerService, then rethrown with a bare throw, so
                // the caller still receives the original exception and its stack trace.
                ExceptionHandlerService.HandleException(ex, nameof(DataverseService), nameof(InvokeCustomApi), false, true, "");
                throw;
            }
        }

        /// <summary>
        /// Gets the currency for a project
        /// </summary>
        /// <param name="VeltebexProjectId"></param>
        /// <returns></returns>
        public async Task<EntityCollection> GetCurrencyForProject(string VeltebexProjectId)
        {
            try
            {
                // Filters on the project's primary key, so at most one row comes back.
                QueryExpression projQuery = new QueryExpression("sensei_project");
                projQuery.Criteria.AddCondition("sensei_projectid", ConditionOperator.Equal, VeltebexProjectId);
                // AddLink defaults to an inner join, so a project without a currency yields an
                // empty collection rather than a row without currency data.
                LinkEntity curLink = projQuery.AddLink("transactioncurrency", "transactioncurrencyid", "transactioncurrencyid");
                // With this alias the linked columns arrive as AliasedValue attributes named
                // Currency.currencyname, Currency.currencysymbol and so on, and callers must read
                // them under those names.
                curLink.EntityAlias = "Currency";
                curLink.Columns.AddColumns("currencyname", "currencyprecision", "currencysymbol", "isocurrencycode");

                return await ServiceClient.RetrieveMultipleAsync(projQuery);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetCurrencyForProject), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the currency for the organization
        /// </summary>
        /// <returns></returns>
        public async Task<EntityCollection> GetCurrencyForOrganization()
        {
            try
            {
                // No criteria are set, so every organization row is read. Each row is joined on
                // its base currency and gets the same Currency.* aliased columns as the project
                // query above.
                QueryExpression orgQuery = new QueryExpression("organization");
                LinkEntity curLink = orgQuery.AddLink("transactioncurrency", "basecurrencyid", "transactioncurrencyid");
                curLink.EntityAlias = "Currency";
                curLink.Columns.AddColumns("currencyname", "currencyprecision", "currencysymbol", "isocurrencycode");

                return await ServiceClient.RetrieveMultipleAsync(orgQuery);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), "GetCurrencyForOrganisation", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all approved timesheet rows for a project
        /// </summary>
        /// <param name="VeltebexProjectId"></param>
        /// <returns></returns>
        public async Task<EntityCollection> GetApprovedTimesheetData(string VeltebexProjectId, CancellationToken cancellationToken)
        {
            try
            {
                // The query returns one row per timesheet data entry. Both links are inner joins,
                // so a row survives only if its timesheet meets the status condition and it has
                // data entries, and rows without a task are filtered out. The project id is
                // XML-escaped before interpolation, so quotes or angle brackets in it stay part of
                // the attribute value.
                var fetchXML = $@"<fetch>
                  <entity name=""sensei_timesheetrow"">
                    <attribute name=""sensei_task"" />
                    <filter type=""and"">
                      <condition attribute=""sensei_project"" operator=""eq"" value=""{System.Security.SecurityElement.Escape(VeltebexProjectId)}"" />
                      <condition attribute=""sensei_task"" operator=""not-null"" value="""" />
                    </filter>
                    <link-entity name=""sensei_timesheet"" from=""sensei_timesheetid"" to=""sensei_timesheet"" link-type=""inner"" alias=""ts"">
                      <attribute name=""sensei_timesheetperiod"" />
                      <attribute name=""sensei_bookableresource"" />
                      <filter>
                        <condition attribute=""sensei_timesheetstatus"" operator=""eq"" value=""955000002"" />
                      </filter>
                    </link-entity>
                    <link-entity name=""sensei_timesheetdata"" from=""sensei_timesheetrow"" to=""sensei_timesheetrowid"" link-type=""inner"" alias=""tsd"">
                      <attribute name=""sensei_date"" />
                      <attribute name=""sensei_hours"" />
                    </link-entity>
                  </entity>
                </fetch>";

                // Sent through GetAllRecordsWithFetchXML so that every page is gathered, not just
                // the first. The caller's token is checked before each page request.
                return await GetAllRecordsWithFetchXML(fetchXML, cancellationToken);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetApprovedTimesheetData), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets cost rates by resource IDs
        /// </summary>
        /// <param name="ResourceIds"></param>
        /// <returns></returns>
        public Task<EntityCollection> GetCostRatesByResourceIds(List<string> ResourceIds)
        {
            try
            {
                // Builds one value element per id, each XML-escaped, for the in condition below.
                // For ids a and b it produces <value>a</value><value>b</value>. An empty list
                // leaves the condition with no values.
                StringBuilder sb = new StringBuilder();
                foreach (string id in ResourceIds)
                {
                    sb.Append("<value>" + System.Security.SecurityElement.Escape(id) + "</value>");
                }
                // Results are ordered by resource and then by effective date, so each resource's
                // rates come back grouped together and in date order.
                var fetchXML = $@"<fetch>
                  <entity name=""sensei_resourcecostrate"">
                    <attribute name=""sensei_bookableresource"" />
                    <attribute name=""sensei_effectivedate"" />
                    <attribute name=""sensei_rate"" />
                    <filter>
                      <condition attribute=""sensei_rate"" operator=""not-null"" value="""" />
                      <condition attribute=""sensei_bookableresource"" operator=""in"" uitype=""sensei_bookableresource"">
                        {sb}
                      </condition>
                    </filter>
                    <order attribute=""sensei_bookableresource"" />
                    <order attribute=""sensei_effectivedate"" />
                  </entity>
                </fetch>";

                // Passes the default token, so this paged read cannot be cancelled by the caller.
                return GetAllRecordsWithFetchXML(fetchXML, default);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), "GetCostRateByResources", ex);
                throw;
            }
        }

        /// <summary>
        /// Creates a new project desktop config entity.
        /// </summary>
        /// <param name="VeltebexProjectId">Veltebex project ID for the new config.</param>
        /// <param name="ProjectDesktopId">Project desktop ID for the new config.</param>
        /// <param name="key">The setting key for the new config.</param>
        /// <param name="value">The setting value for the new config.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task<Guid> CreateProjectDesktopConfig(string VeltebexProjectId, string ProjectDesktopId, string key, string value)
        {
            Entity newConfig;
            try
            {
                // The project id and desktop id are stored as plain string columns next to the key
                // and value. GetProjectDesktopConfig finds the row again by matching those same
                // three values.
                newConfig = new Entity("sensei_projectdesktop_config");

                newConfig["sensei_projectid"] = VeltebexProjectId;
                newConfig["sensei_projectdesktopid"] = ProjectDesktopId;
                newConfig["sensei_key"] = key;
                newConfig["sensei_value"] = value;

                // The blocking Create runs on the thread pool. The returned task yields the new
                // record's id.
                return Task.Run(() =>
                {
                    return OrgService.Create(newConfig);
                });
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(CreateProjectDesktopConfig), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all the bookable resource records
        /// </summary>
        /// <returns>A Task of promise for a list of entities</returns>
        public Task<EntityCollection> GetBookableResources()
        {
            try
            {
                QueryExpression query = new QueryExpression("sensei_bookableresource")
                {
                    ColumnSet = new ColumnSet("sensei_bookableresourceid", "sensei_name", "sensei_resourcetype", "sensei_enterprisecalendar", "sensei_startdate", "sensei_enddate", "sensei_primaryrole", "sensei_cost", "sensei_sellrate", "statecode")
                };
                // Excludes resources of the External type. The enum is cast to the int option
                // value that the condition compares against.
                query.Criteria.AddCondition("sensei_resourcetype", ConditionOperator.NotEqual, (int)BookableResource.BookableResourceTypes.External);
                // A left outer join keeps resources that have no linked user. Those rows simply
                // lack the User.* aliased columns, so readers must treat them as optional.
                LinkEntity userLink = query.AddLink("systemuser", "sensei_user", "systemuserid", JoinOperator.LeftOuter);
                userLink.EntityAlias = "User";
                userLink.Columns.AddColumns("azureactivedirectoryobjectid", "domainname", "fullname", "internalemailaddress");

                // Task.Run moves the blocking RetrieveMultiple off the calling thread.
                return Task.Run(() =>
                {
                    return OrgService.RetrieveMultiple(query);
                });
            }
            catch (Exception ex)
            {
                ExceptionHandlerService.HandleException(ex, nameof(DataverseService), nameof(GetBookableResources), true, true, "");
                throw;
            }
        }

        /// <summary>
        /// Gets the calendars by name filtered by the names provided
        /// </summary>
        /// <param name="EnterpriseCalendarNames"></param>
        /// <returns></returns>
        public Task<EntityCollection> GetEnterpriseCalendars(List<string> EnterpriseCalendarNames)
        {
            try
            {
                // Empty names are dropped and the rest are XML-escaped. A null entry would make
                // Equals throw, so the list must not contain nulls.
                var names = EnterpriseCalendarNames.Where(value => !value.Equals(string.Empty)).Select(value => System.Security.SecurityElement.Escape(value));

                // The names are joined with closing and opening value tags, so [A, B] becomes
                // <value>A</value> and <value>B</value> on separate lines inside the in condition.
                // The outer link returns a calendar once per exception, or once without ab.*
                // columns if it has none.
                var fetchXML = $@"<?xml version=""1.0"" encoding=""utf-16""?>
<fetch>
  <entity name=""sensei_enterprisecalendar"">
    <attribute name=""sensei_name"" />
    <attribute name=""sensei_enterprisecalendarid"" />
    <attribute name=""sensei_hoursperworkday"" />
    <attribute name=""sensei_mondayisworkday"" />
    <attribute name=""sensei_tuesdayisworkday"" />
    <attribute name=""sensei_wednesdayisworkday"" />
    <attribute name=""sensei_thursdayisworkday"" />
    <attribute name=""sensei_fridayisworkday"" />
    <attribute name=""sensei_saturdayisworkday"" />
    <attribute name=""sensei_sundayisworkday"" />
    <filter>
      <condition attribute=""sensei_name"" operator=""in"">
        <value>{string.Join("</value>\r\n        <value>", names)}</value>
      </condition>
    </filter>
    <link-entity name=""sensei_calendarexception"" from=""sensei_enterprisecalendar"" to=""sensei_enterprisecalendarid"" link-type=""outer"" alias=""ab"" visible=""true"">
      <attribute name=""sensei_calendarexceptionid"" />
      <attribute name=""sensei_enterprisecalendar"" />
      <attribute name=""sensei_from"" />
      <attribute name=""sensei_name"" />
      <attribute name=""sensei_to"" />
    </link-entity>
  </entity>
</fetch>";
                // Issued as a single request rather than through GetAllRecordsWithFetchXML.
                return ServiceClient.RetrieveMultipleAsync(new FetchExpression(fetchXML));
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetEnterpriseCalendars), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all the calendar exception records optionally filtered by a list of passed GUIDs
        /// </summary>
        /// <param name="BookableResourceGuids"></param>
        /// <returns>A task or promise of calendar exceptions</returns>
        public Task<EntityCollection> GetCalendarExceptions(string BookableResourceGuids = "")
        {
            try
            {
                // Splits the comma list and keeps only the parts that parse as GUIDs. The default
                // empty string, or text with no valid GUID, leaves nothing, so the filter below is
                // omitted and every calendar exception is returned. For "x,<guid>", only the GUID
                // survives.
                var guids = BookableResourceGuids.Split(',').Where(value => Guid.TryParse(value, out _)).Select(value => System.Security.SecurityElement.Escape(value));
                // The filter element is emitted only when at least one GUID survived. Otherwise
                // the entity has attributes and no filter.
                var fetchXML = $@"<?xml version=""1.0"" encoding=""utf-16""?>
<fetch>
    <entity name=""sensei_calendarexception"">
    <attribute name=""sensei_bookableresource"" />
    <attribute name=""sensei_calendarexceptionid"" />
    <attribute name=""sensei_from"" />
    <attribute name=""sensei_name"" />
    <attribute name=""sensei_to"" />
    {(guids.Any() ? $@"<filter>
        <condition attribute=""sensei_bookableresource"" operator=""in"">
            <value>{string.Join("</value>\r\n        <value>", guids)}</value>
        </condition>
    </filter>" : "")}
    </entity>
</fetch>";

                return ServiceClient.RetrieveMultipleAsync(new FetchExpression(fetchXML));
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetCalendarExceptions), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the project desktop config records with a specific key synchronously
        /// </summary>
        public EntityCollection GetProjectDesktopConfigSync(string VeltebexProjectId, string ProjectDesktopId, string key)
        {
            try
            {
                // Uses the same three-way match as GetProjectDesktopConfig but blocks the caller.
                // GetConfigSync relies on it.
                var queryExt = new QueryExpression("sensei_projectdesktop_config")
                {
                    ColumnSet = new ColumnSet("sensei_projectdesktop_configid", "sensei_key", "sensei_value")
                };

                // All three conditions must match, so the same key can exist separately for each
                // project and desktop pair.
                queryExt.Criteria.AddCondition("sensei_key", ConditionOperator.Equal, key);
                queryExt.Criteria.AddCondition("sensei_projectid", ConditionOperator.Equal, VeltebexProjectId);
                queryExt.Criteria.AddCondition("sensei_projectdesktopid", ConditionOperator.Equal, ProjectDesktopId);

                return OrgService.RetrieveMultiple(queryExt);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetProjectDesktopConfigSync), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all the project desktop config records with a specific key for a particular desktop project in a particular Veltebex project
        /// </summary>
        /// <param name="key">key to filter by</param>
        /// <param name="VeltebexProjectId">Project ID (Guid)</param>
        /// <param name="ProjectDesktopId">Project desktop ID (Guid)</param>
        /// <returns>A task or promise of project desktop config records</returns>
        public Task<EntityCollection> GetProjectDesktopConfig(string VeltebexProjectId, string ProjectDesktopId, string key)
        {
            try
            {
                var query = new QueryExpression("sensei_projectdesktop_config")
                {
                    ColumnSet = new ColumnSet("sensei_projectdesktop_configid", "sensei_key", "sensei_value")
                };

                query.Criteria.AddCondition("sensei_key", ConditionOperator.Equal, key);
                query.Criteria.AddCondition("sensei_projectid", ConditionOperator.Equal, VeltebexProjectId);
                query.Criteria.AddCondition("sensei_projectdesktopid", ConditionOperator.Equal, ProjectDesktopId);

                // The blocking query runs on the thread pool, and a continuation inspects the
                // outcome.
                return Task.Run(() =>
                {
                    return OrgService.RetrieveMultiple(query);
                }).ContinueWith(t =>
                {
                    // Faults of the background query are reported here, because the surrounding
                    // catch only sees errors raised while building the query. Reading t.Result
                    // then rethrows the fault to the caller wrapped in an AggregateException.
                    if (t.IsFaulted)
                    {
                        ExceptionHandlerService.HandleException(t.Exception, nameof(DataverseService), nameof(GetProjectDesktopConfig), true, false, "");
                    }
                    return t.Result;
                });
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetProjectDesktopConfig), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all the projects in Dataverse in a grouped format with how many tasks there are for each project and a list of external system links.
        /// </summary>
        /// <param name="ActiveProjects"></param>
        /// <returns>A promise or task for a list of projects</returns>
        public Task<EntityCollection> GetProjects(bool ActiveProjects = true)
        {
            try
            {
                // This is an aggregate FetchXML query. Grouping on the project columns and on
                // every external project and external system column gives one row per project and
                // external link. Each row carries a distinct count of the project's tasks as
                // task_count. The outer joins keep projects that have no links or tasks. When
                // ActiveProjects is true, only projects with statecode 0 are included.
                var fetchXML =
                    $@"<?xml version=""1.0"" encoding=""utf-16""?>
                    <fetch distinct=""true"" aggregate=""true"">
                      <entity name=""sensei_project"">
                        <attribute name=""sensei_name"" groupby=""true"" alias=""name"" />
                        <attribute name=""sensei_projectid"" groupby=""true"" alias=""id"" />
                        <attribute name=""sensei_description"" groupby=""true"" alias=""description"" />
                        {(ActiveProjects ? "<filter>\r\n    <condition attribute=\"statecode\" operator=\"eq\" value=\"0\" />\r\n</filter>" : "")}
                        <link-entity name=""sensei_externalproject"" from=""sensei_project"" to=""sensei_projectid"" link-type=""outer"" alias=""ext"">
                          <attribute name=""sensei_externalprojectidentifier"" alias=""ext_proj_id"" groupby=""true"" />
                          <attribute name=""sensei_project"" alias=""ext_sensei_id"" groupby=""true"" />
                          <link-entity name=""sensei_externalsystem"" from=""sensei_externalsystemid"" to=""sensei_externalsystem"" link-type=""outer"" alias=""ext_system"">
                            <attribute name=""sensei_iconurl"" alias=""iconurl"" groupby=""true"" />
                            <attribute name=""sensei_name"" alias=""ext_system_name"" groupby=""true"" />
                            <attribute name=""sensei_externalsystemid"" alias=""ext_system_id"" groupby=""true"" />
                          </link-entity>
                        </link-entity>
                        <link-entity name=""sensei_task"" from=""sensei_project"" to=""sensei_projectid"" link-type=""outer"" alias=""task"">
                          <attribute name=""sensei_taskid"" alias=""task_count"" aggregate=""countcolumn"" distinct=""true"" />
                        </link-entity>
                      </entity>
                    </fetch>";

                // Paged through GetAllRecordsWithFetchXML with the default token, so this read
                // cannot be cancelled.
                return GetAllRecordsWithFetchXML(fetchXML, default);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetProjects), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns all tasks for the current project
        /// </summary>
        /// <param name="VeltebexProjectId">The Veltebex project ID</param>
        /// <returns>A promise or task of entities</returns>
        public Task<EntityCollection> GetProjectTasks(Guid VeltebexProjectId)
        {
            try
            {
                // The hash column is read only while the delta-hash feature flag is on, so
                // consumers of these rows must treat sensei_hash as optional.
                var columns = Utils.FeatureFlag.TestFeature(Utils.FeatureFlag.DELTA_HASH_FEATURE)
                    ? new List<string> { "sensei_taskid", "sensei_name", "sensei_hash", "sensei_parenttask" }
                    : new List<string> { "sensei_taskid", "sensei_name", "sensei_parenttask" };

                QueryExpression query = new QueryExpression("sensei_task")
                {
                    ColumnSet = new ColumnSet(columns.ToArray())
                };
                // The project's Guid is compared directly against the lookup column, so only tasks
                // of that project come back.
                query.Criteria.AddCondition("sensei_project", ConditionOperator.Equal, VeltebexProjectId);

                return Task.Run(() =>
                {
                    return OrgService.RetrieveMultiple(query);
                });
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetProjectTasks), ex);
                throw;
            }
        }

        /// <summary>
        /// Loads resource assignments for the specified Veltebex project asynchronously.
        /// </summary>
        /// <param name="VeltebexProjectId">The Veltebex project ID.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task<EntityCollection> GetResourceAssignments(Guid VeltebexProjectId)
        {
            try
            {
                // The same feature-flag switch as in GetProjectTasks: with the flag on,
                // sensei_hash is added to the otherwise identical column list.
                var columns = Utils.FeatureFlag.TestFeature(Utils.FeatureFlag.DELTA_HASH_FEATURE)
                    ?
                    new List<string> { "sensei_resourceassignmentid", "sensei_name", "sensei_hash", "sensei_externalassignmentid", "sensei_task", "sensei_resource" }
                    :
                    new List<string> { "sensei_resourceassignmentid", "sensei_name", "sensei_externalassignmentid", "sensei_task", "sensei_resource" };

                QueryExpression query = new QueryExpression("sensei_resourceassignment")
                {
                    ColumnSet = new ColumnSet(columns.ToArray())
                };
                // An inner join to the task both supplies Task.sensei_name and restricts
                // assignments to the given project. The project condition sits on the link
                // criteria rather than on the assignment itself.
                LinkEntity link = query.AddLink("sensei_task", "sensei_task", "sensei_taskid");
                link.EntityAlias = "Task";
                link.Columns.AddColumn("sensei_name");
                link.LinkCriteria.AddCondition("sensei_project", ConditionOperator.Equal, VeltebexProjectId);

                return Task.Run(() =>
                {
                    return OrgService.RetrieveMultiple(query);
                }).ContinueWith(t =>
                {
                    // As in GetProjectDesktopConfig, a faulted query is reported in the
                    // continuation. t.Result then surfaces the error to the caller as an
                    // AggregateException.
                    if (t.IsFaulted)
                    {
                        ExceptionHandlerService.HandleException(t.Exception, nameof(DataverseService), nameof(GetResourceAssignments), true, false, "");
                    }
                    return t.Result;
                });
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), "GetResourceAssignements", ex);
                throw;
            }
        }

        /// <summary>
        /// Upserts a record. It builds an entity of type T for the logical name, copies every
        /// attribute, and then updates when an id is given or creates a new record otherwise.
        /// Activator looks up a constructor of T that takes the logical name, so T must have one.
        /// </summary>
        private async Task SyncEntityAsync<T>(
            string internalName,
            Dictionary<string, object> attributes,
            Guid? entityId = null)
            where T : Entity
        {
            var entity = (T)Activator.CreateInstance(typeof(T), internalName);

            foreach (var attribute in attributes)
            {
                entity[attribute.Key] = attribute.Value;
            }

            // A non-null id means the record already exists and only the supplied attributes are
            // overwritten. A null id creates a fresh record and its new id is discarded.
            if (entityId.HasValue)
            {
                entity.Id = entityId.Value;
                await ServiceClient.UpdateAsync(entity);
            }
            else
            {
                await ServiceClient.CreateAsync(entity);
            }
        }

        /// <summary>
        /// Writes the primary external project row that ties a project to the fixed project-desktop
        /// external system. It updates that row when externalProjectId is set and creates it
        /// otherwise.
        /// </summary>
        private async Task SyncExternalProjectAsync(
            Guid veltebexProjectId,
            EntityCollection projectDesktopProjects,
            string projectDesktopId,
            string projectName,
            Guid? externalProjectId)
        {
            // Every call writes all five columns, so an update also resets sensei_isprimary to
            // true and replaces the name.
            var attributes = new Dictionary<string, object>
            {
                { "sensei_project", new EntityReference("sensei_project", veltebexProjectId) },
                { "sensei_externalsystem", new EntityReference("sensei_externalsystem", new Guid(Constants.ProjectDesktopGuid)) },
                {
                    "sensei_externalprojectidentifier",
                    projectDesktopProjects.Entities.Count > 0
                        ? projectDesktopProjects.Entities.First().GetAttributeValue<string>("sensei_projectdesktop_projectid_key")
                        : projectDesktopId
                },
                { "sensei_name", projectName },
                { "sensei_isprimary", true }
            };

            await SyncEntityAsync<Entity>("sensei_externalproject", attributes, externalProjectId);
        }

        /// <summary>
        /// Writes the record that maps a desktop project key to its display name. It updates when a
        /// record already exists and creates one when the guid is null.
        /// </summary>
        private async Task SyncProjectDesktopProjectAsync(
            string projectName,
            string mppId,
            Guid? projectDesktopGuid)
        {
            var attributes = new Dictionary<string, object>
            {
                { "sensei_name", projectName },
                { "sensei_projectdesktop_projectid_key", mppId }
            };

            await SyncEntityAsync<Entity>("sensei_projectdesktop_project", attributes, projectDesktopGuid);
        }

        /// <summary>
        /// Links an Veltebex project with an external project by updating project and external project details.
        /// </summary>
        /// <param name="VeltebexProjectId">The Veltebex project ID to link.</param>
        /// <param name="ExternalProjectId">The external project ID to link to.</param>
        /// <param name="project">The MS Project project instance.</param>
        /// <returns>A task indicating success or failure of the linking operation.</returns>
        public async Task<bool> LinkProject(Guid VeltebexProjectId, string ExternalProjectId, Microsoft.Office.Interop.MSProject.Project project)
        {
            try
            {

                // The three reads do not depend on each other, so they start together and are
                // awaited as a group. The wait is that of the slowest one.
                var externalProjectTask = GetExternalProjectsById(VeltebexProjectId);
                var projectDesktopProjectsTask = GetProjectDesktopProjectById(ExternalProjectId);
                var veltebexProjectTask = GetProjectByIdAsync(VeltebexProjectId, new ColumnSet("sensei_name"));

                await Task.WhenAll(externalProjectTask, projectDesktopProjectsTask, veltebexProjectTask);

                var externalProject = externalProjectTask.Result;
                var projectDesktopProjects = projectDesktopProjectsTask.Result;
                var veltebexProject = veltebexProjectTask.Result;

                // Stops when the project already has a project-desktop external link that carries
                // an identifier. A link row without an identifier does not block relinking.
                if (externalProject.Entities.Count > 0 &&
                    externalProject.Entities.FirstOrDefault()?.Contains("sensei_externalprojectidentifier") == true)
                {
                    throw new InvalidOperationException("Selected project is already linked in Veltebex?!");
                }

                // GetProjectByIdAsync returns null when no project matches. That case is only
                // reached after the link check has passed.
                if (veltebexProject == null)
                {
                    throw new InvalidOperationException("Selected project doesn't exist in Veltebex?!");
                }

                // The entity was read with only sensei_name, so the update sends that column plus
                // the new external id and a cleared last sync date.
                veltebexProject["sensei_externalprojectid"] = ExternalProjectId;
                veltebexProject["sensei_lastsyncdate"] = null;

                // The MS Project name is cut to 200 characters, and the same shortened name goes
                // into both upserted records.
                string projectName = Utilities.ApplyCharacterLimit(project.Project, 200);

                // The project update and the two upserts touch different tables and use only
                // values already in hand, so they run in parallel. They are separate requests, so
                // if one fails the others that succeeded are not rolled back.
                await Task.WhenAll(
                    ServiceClient.UpdateAsync(veltebexProject),
                    SyncProjectDesktopProjectAsync(
                        projectName,
                        ExternalProjectId,
                        projectDesktopProjects.Entities.FirstOrDefault()?.Id),
                    SyncExternalProjectAsync(
                        VeltebexProjectId,
                        projectDesktopProjects,
                        ExternalProjectId,
                        projectName,
                        externalProject.Entities.FirstOrDefault()?.Id));

                // Returns true when all steps complete. Every failure surfaces as an exception
                // rather than a false result.
                return true;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(LinkProject), ex);
                throw;
            }
        }

        /// <summary>
        /// Get a project desktop project by id
        /// </summary>
        /// <param name="ExternalProjectId"></param>
        /// <returns></returns>
        public async Task<EntityCollection> GetProjectDesktopProjectById(string ExternalProjectId)
        {
            var project = Globals.VeltebexAddIn.Application.ActiveProject;

            QueryExpression projectDesktopQuery = new QueryExpression("sensei_projectdesktop_project")
            {
                ColumnSet = new ColumnSet("sensei_projectdesktop_projectid", "sensei_name", "sensei_projectdesktop_projectid_key")
            };

            // Matches on the key column, so the result holds every desktop project record stored
            // under that external id.
            projectDesktopQuery.Criteria.AddCondition("sensei_projectdesktop_projectid_key", ConditionOperator.Equal, ExternalProjectId);

            return await Task.Run(() =>
            {
                return OrgService.RetrieveMultiple(projectDesktopQuery);
            });
        }

        /// <summary>
        /// Get external tasks
        /// </summary>
        /// <param name="VeltebexProjectId"></param>
        /// <returns></returns>
        public async Task<EntityCollection> GetExternalTasksById(Guid VeltebexProjectId)
        {
            QueryExpression extQuery = new QueryExpression("sensei_task")
            {
                ColumnSet = new ColumnSet("sensei_taskid", "sensei_name", "sensei_parenttask"),
            };

            // Guid.Empty skips the project filter, so that call returns every task across all
            // projects.
            if (VeltebexProjectId != Guid.Empty)
            {
                extQuery.Criteria.AddCondition("sensei_project", ConditionOperator.Equal, VeltebexProjectId);
            }

            // The blocking query is wrapped in Task.Run.
            return await Task.Run(() =>
            {
                return OrgService.RetrieveMultiple(extQuery);
            });
        }

        /// <summary>
        /// Checks if the external project is linked to another Veltebex project.
        /// </summary>
        /// <param name="VeltebexProjectId">The Veltebex project ID.</param>
        /// <returns>True if the project is linked, false otherwise.</returns>
        public async Task<bool> IsProjectLinked(Guid VeltebexProjectId)
        {
            var externalProject = await GetExternalProjectsById(VeltebexProjectId);

            // Any project-desktop external project row counts as linked, even one without an
            // identifier. LinkProject's own check also requires sensei_externalprojectidentifier.
            return externalProject.Entities.Count > 0;
        }

        /// <summary>
        /// Gets a specific external project record for an Veltebex project
        /// </summary>
        /// <param name="VeltebexProjectId">Veltebex project ID to find the linked external project record for</param>
        /// <returns>A task or promise of the Entity</returns>
        public async Task<EntityCollection> GetExternalProjectsById(Guid VeltebexProjectId)
        {
            var extQuery = new QueryExpression("sensei_externalproject")
            {
                ColumnSet = new ColumnSet("sensei_externalprojectid", "sensei_name", "sensei_lastsyncdate", "sensei_project", "sensei_externalprojectidentifier")
            };

            // Guid.Empty again drops the project filter, which then returns every external project
            // of the project-desktop system.
            if (VeltebexProjectId != Guid.Empty)
            {
                extQuery.Criteria.AddCondition("sensei_project", ConditionOperator.Equal, VeltebexProjectId);
            }
            // This condition is always applied, so links to other external systems are never
            // returned here.
            extQuery.Criteria.AddCondition("sensei_externalsystem", ConditionOperator.Equal, new Guid(Constants.ProjectDesktopGuid));

            return await ServiceClient.RetrieveMultipleAsync(extQuery);
        }

        /// <summary>
        /// Load a stamped external project
        /// </summary>
        /// <param name="ExternalProjectIdentifier"></param>
        /// <returns>A project entity or null</returns>
        public Entity GetProjectInfo(string ExternalProjectIdentifier)
        {
            QueryExpression extQuery = new QueryExpression("sensei_externalproject")
            {
                ColumnSet = new ColumnSet("sensei_externalprojectid", "sensei_name", "sensei_lastsyncdate", "sensei_project")
            };

            extQuery.Criteria.AddCondition("sensei_externalsystem", ConditionOperator.Equal, new Guid(Constants.ProjectDesktopGuid));
            // Finds the link by the identifier stamped for the project-desktop system.
            extQuery.Criteria.AddCondition("sensei_externalprojectidentifier", ConditionOperator.Equal, ExternalProjectIdentifier);

            // An inner join drops links whose project row is missing. It adds
            // Project.sensei_description and Project.sensei_lastsyncdate as aliased values beside
            // the link's own columns.
            LinkEntity projectLink = extQuery.AddLink("sensei_project", "sensei_project", "sensei_projectid", JoinOperator.Inner);
            projectLink.EntityAlias = "Project";
            projectLink.Columns.AddColumn("sensei_description");
            projectLink.Columns.AddColumn("sensei_lastsyncdate");

            var externalProjects = OrgService.RetrieveMultiple(extQuery);

            // Only the first match is returned. With no match the method returns null instead of
            // an empty entity.
            if (externalProjects.Entities.Count > 0)
            {
                return externalProjects.Entities.First();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Updates the value of an existing project desktop config record.
        /// </summary>
        /// <param name="ProjectDesktopConfigId">The ID of the config record to update.</param>
        /// <param name="key">The config key.</param>
        /// <param name="value">The new config value.</param>
        public Task UpdateProjectDesktopConfig(Guid ProjectDesktopConfigId, string key, string value)
        {
            Entity updateEntity;
            try
            {
                // The entity carries only the id and sensei_value, so the update leaves the row's
                // other columns as they are.
                updateEntity = new Entity("sensei_projectdesktop_config", ProjectDesktopConfigId);

                updateEntity["sensei_value"] = value;

                // The blocking Update runs on the thread pool, and the returned task completes
                // when it finishes.
                return Task.Run(() =>
                {
                    OrgService.Update(updateEntity);
                });
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(UpdateProjectDesktopConfig), ex);
                throw;
            }
        }

        /// <summary>
        /// Loads a config value using the current Veltebex project and the project desktop
        /// </summary>
        /// <typeparam name="T">The type of the value to return</typeparam>
        /// <param name="key">The project deskto config key for the value we need to check</param>
        /// <returns>A Tuple of the type and the id.</returns>
        public Tuple<T, string> GetConfigSync<T>(string key)
        {
            try
            {
                // Load the entity record with our config value in it
                var config = GetProjectDesktopConfigSync(Utilities.ReadDocumentProperty("ConnectedProjectId", Globals.VeltebexAddIn.Application.ActiveProject), Utilities.ReadDocumentProperty("ProjectId", Globals.VeltebexAddIn.Application.ActiveProject), key);

                // Check we got a value
                if (config.Entities.Count > 0)
                {
                    // Only the first matching row is read, so any further rows with the same key
                    // are ignored.
                    var configValue = config[0].GetAttributeValue<string>("sensei_value");
                    // The stored string is turned back into T by Deserialize. An empty value
                    // yields default(T) rather than an error.
                    T deserializedConfig = Deserialize<T>(configValue);
                    var entityId = config[0].Id;

                    return new Tuple<T, string>(deserializedConfig, entityId.ToString());
                }
                else
                {
                    // Null, not a tuple holding default values, signals that nothing is stored for
                    // this key, so callers must null-check.
                    return null;
                }
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetConfigSync), ex);
                throw;
            }
        }

        /// <summary>
        /// Loads a config value using the current Veltebex project and the project desktop
        /// </summary>
        /// <typeparam name="T">The type of the value to return</typeparam>
        /// <param name="key">The project deskto config key for the value we need to check</param>
        /// <returns>A Tuple of the type and the id.</returns>
        public async Task<Tuple<T, string>> GetConfig<T>(string key)
        {
            try
            {
                // Load the entity record with our config value in it
                var config = await GetProjectDesktopConfig(Utilities.ReadDocumentProperty("ConnectedProjectId", Globals.VeltebexAddIn.Application.ActiveProject), Utilities.ReadDocumentProperty("ProjectId", Globals.VeltebexAddIn.Application.ActiveProject), key);

                // Check we got a value
                if (config.Entities.Count > 0)
                {
                    // Same as GetConfigSync but awaited. The first row's value and id come back
                    // together, so a later SaveConfig can update that same row.
                    var configValue = config[0].GetAttributeValue<string>("sensei_value");

                    return new Tuple<T, string>(Deserialize<T>(configValue), config[0].Id.ToString());
                }
                else
                {
                    // Returns null when no row matched the key for the active project and desktop.
                    return null;
                }
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetConfig), ex);
                throw;
            }
        }

        /// <summary>
        /// Saves an object to a JSON config value
        /// </summary>
        /// <typeparam name="T">The type of the object to save to the config value</typeparam>
        /// <param name="Id">Guid identifier for config row, if this is here we're updating</param>
        /// <param name="key">The key value for the config row</param>
        /// <param name="value">The T object to serialize to JSON and store</param>
        /// <returns></returns>
        public async Task SaveConfig<T>(Guid Id, string key, T value)
        {
            try
            {
                // Serialise the incoming value
                var serializer = new DataContractJsonSerializer(typeof(T));
                string json;

                // DataContractJsonSerializer writes UTF-8 bytes. Rewinding and then reading with
                // StreamReader, which defaults to UTF-8, turns them back into the JSON text.
                using (var memoryStream = new MemoryStream())
                {
                    serializer.WriteObject(memoryStream, value);
                    // Without rewinding, the reader would start at the end of the written data and
                    // return an empty string.
                    memoryStream.Position = 0;

                    using (StreamReader sr = new StreamReader(memoryStream))
                    {
                        json = sr.ReadToEnd();
                    }
                }

                // If we have an Id then we are updating
                if (Id != Guid.Empty)
                {
                    // A non-empty id overwrites that row's value in place. The row is addressed by
                    // id alone, without matching on the key.
                    await UpdateProjectDesktopConfig(Id, key, json);
                    return;
                }

                // Otherwise create a new config row
                await CreateProjectDesktopConfig(Utilities.ReadDocumentProperty("ConnectedProjectId", Globals.VeltebexAddIn.Application.ActiveProject), Utilities.ReadDocumentProperty("ProjectId", Globals.VeltebexAddIn.Application.ActiveProject), key, json);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(SaveConfig), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets EnityMetadata for a table 
        /// </summary>
        /// <param name="EntityInternalName">Internal name of the entity to retrieve attribute data for</param>
        /// <returns>A task or promise of an EntityMetadata object</returns>
        public async Task<EntityMetadata> GetEntityAttributeData(string EntityInternalName)
        {
            try
            {
                // EntityFilters.All returns attributes, relationships, privileges and the table's
                // own metadata. RetrieveAsIfPublished also includes customizations that are not
                // yet published.
                RetrieveEntityRequest request = new RetrieveEntityRequest
                {
                    LogicalName = EntityInternalName,
                    EntityFilters = EntityFilters.All,
                    RetrieveAsIfPublished = true
                };

                // The blocking Execute runs on the thread pool and is cast to the matching
                // response type.
                var response = await Task.Run(() =>
                {
                    return (RetrieveEntityResponse)OrgService.Execute(request);
                });

                return response.EntityMetadata;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetEntityAttributeData), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets config setting from the remote config system
        /// </summary>
        /// <param name="ConfigName">Key name</param>
        /// <param name="Default">Default value to use if config setting was not found</param>
        /// <returns></returns>
        public async Task<T> GetVeltebexConfigSetting<T>(string ConfigName, string Default)
        {
            try
            {
                QueryExpression query = new QueryExpression("sensei_senseiconfigsettings")
                {
                    ColumnSet = new ColumnSet("sensei_name", "sensei_value")
                };

                query.Criteria.AddCondition("sensei_name", ConditionOperator.Equal, ConfigName);

                // ConfigureAwait(false) lets the rest of the method continue on a pool thread
                // instead of returning to the caller's context.
                var Config = await Task.Run(() =>
                {
                    return OrgService.RetrieveMultiple(query);
                }).ConfigureAwait(false);

                // The first row with the given name wins. Its value is JSON, deserialized the same
                // way as project desktop settings.
                if (Config.Entities.Count > 0)
                {
                    return Deserialize<T>(Config.Entities[0].GetAttributeValue<string>("sensei_value"));
                }

                // The fallback is also JSON text, so it goes through the same Deserialize. With no
                // matching row and a Default of "5" for an int, the result is 5. An empty Default
                // gives default(T).
                return Deserialize<T>(Default);
            }
            catch (Exception ex)
            {
                ExceptionHandlerService.HandleException(ex, nameof(DataverseService), nameof(GetVeltebexConfigSetting), false, true, "");
                throw;
            }
        }

        /// <summary>
        /// Get security roles assigned to user
        /// </summary>
        /// <returns></returns>
        public async Task<EntityCollection> GetAssignedSecurityRoles()
        {
            try
            {
                // WhoAmI supplies the current user's id for both queries below.
                var currentUser = (WhoAmIResponse)await ServiceClient.ExecuteAsync(new WhoAmIRequest());

                // Directly assigned roles: the user's role rows, joined to role for
                // Role.parentrootroleid.
                var userQuery = new QueryExpression("systemuserroles")
                {
                    ColumnSet = new ColumnSet("roleid")
                };
                userQuery.Criteria.AddCondition("systemuserid", ConditionOperator.Equal, currentUser.UserId);
                var userLink = userQuery.AddLink("role", "roleid", "roleid", JoinOperator.Inner);
                userLink.EntityAlias = "Role";
                userLink.Columns.AddColumn("parentrootroleid");

                // Team-derived roles follow teammembership to teamroles to role. The nested inner
                // joins drop teams that have no roles.
                var teamQuery = new QueryExpression("teammembership")
                {
                    ColumnSet = new ColumnSet("systemuserid")
                };
                teamQuery.Criteria.AddCondition("systemuserid", ConditionOperator.Equal, currentUser.UserId);
                var teamLink = teamQuery.AddLink("teamroles", "teamid", "teamid", JoinOperator.Inner);
                teamLink.EntityAlias = "TeamRole";
                var teamRoleLink = teamLink.AddLink("role", "roleid", "roleid", JoinOperator.Inner);
                teamRoleLink.EntityAlias = "Role";
                teamRoleLink.Columns.AddColumn("parentrootroleid");

                // Both queries start before either is awaited, so they run concurrently.
                var userTask = ServiceClient.RetrieveMultipleAsync(userQuery);
                var teamTask = ServiceClient.RetrieveMultipleAsync(teamQuery);

                await Task.WhenAll(userTask, teamTask);

                // Combines direct and team rows into one collection. Each row carries
                // Role.parentrootroleid as an aliased value, whichever path it came from.
                return new EntityCollection(userTask.Result.Entities.Union(teamTask.Result.Entities).ToList());
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetAssignedSecurityRoles), ex);
                throw;
            }
        }

        /// <summary>
        /// Checks if the target environment has the Veltebex solution installed
        /// </summary>
        /// <returns></returns>
        public async Task<Tuple<bool, string>> CheckIfEnvironmentHasVeltebex()
        {
            try
            {
                QueryExpression query = new QueryExpression("appmodule")
                {
                    ColumnSet = new ColumnSet("name", "publisherid", "solutionid", "versionnumber"),
                };
                // Looks for the app module by unique name. Any row at all counts as present.
                query.Criteria.AddCondition("uniquename", ConditionOperator.Equal, "sensei_kaizen");
                var response = await ServiceClient.RetrieveMultipleAsync(query);

                // Get Main Veltebex app version number
                var solutionQuery = new QueryExpression("solution")
                {
                    ColumnSet = new ColumnSet("solutionid", "uniquename", "version")
                };
                solutionQuery.Criteria.AddCondition("uniquename", ConditionOperator.Equal, "SenseiProjectIndependent");
                var senseiApp = await ServiceClient.RetrieveMultipleAsync(solutionQuery);

                // Cache
                string senseiVersion = senseiApp?.Entities?.FirstOrDefault()?.GetAttributeValue<string>("version");
                if (senseiVersion != null)
                {
                    DataCache.Instance.VeltebexVersion = senseiVersion;
                }

                // Returns true only when both the app module and the solution exist, together with
                // the solution version. Otherwise it returns false and an empty string.
                return response.Entities.Count > 0 && senseiApp.Entities.Count > 0 ? new Tuple<bool, string>(true, senseiApp.Entities.FirstOrDefault()?.GetAttributeValue<string>("version")) : new Tuple<bool, string>(false, string.Empty);
            }
            catch (Exception ex)
            {
                // The failure is sent both to telemetry and to the exception handler before being
                // rethrown.
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(CheckIfEnvironmentHasVeltebex), ex);
                ExceptionHandlerService.HandleException(ex, nameof(DataverseService), nameof(CheckIfEnvironmentHasVeltebex), false, true, "");
                throw;
            }
        }

        /// <summary>
        /// Gets the discovery information for a dataverse environment
        /// </summary>
        /// <returns></returns>
        public DiscoverOrganizationsResult GetDiscoveryInformation()
        {
            // Interactive discovery with an account picker, using Username as the sign-in hint.
            // The async call is blocked on with .Result, so this method does not return until
            // sign-in and discovery are done.
            DiscoverOrganizationsResult result = ServiceClient.DiscoverOnlineOrganizationsAsync(Username, string.Empty, AppId, RedirectURI, false, Authority, PromptBehavior.SelectAccount, false, null).Result;

            // Stores the tenant, the account that actually signed in, and the environment list.
            // GetEnvironmentServiceClient needs both Username and _environments, so this must run
            // before any per-environment call.
            _tenantId = result.Account.HomeAccountId.TenantId;
            Username = result.Account.Username;
            _environments = result.OrganizationDetailCollection;


            return result;
        }

        /// <summary>
        /// Returns if an environment has Veltebex or not
        /// </summary>
        /// <param name="environmentId"></param>
        /// <returns></returns>
        public bool EnvironmentHasVeltebex(string environmentId)
        {
            // Reuses or creates the cached connection for this environment.
            var serviceClient = GetEnvironmentServiceClient(environmentId);
            WhoAmIRequest whoAmIRequest = new WhoAmIRequest();
            WhoAmIResponse whoAmIResponse = (WhoAmIResponse)serviceClient.Execute(whoAmIRequest);

            // A Web API query for app modules with that unique name, read synchronously as a
            // string.
            var result = serviceClient.ExecuteWebRequest(HttpMethod.Get, "appmodules?$filter=uniquename eq 'sensei_kaizen'&$select=appmoduleid,uniquename", null, null).Content.ReadAsStringAsync().Result;

            // True when the returned value array has any element. A response without a value
            // property would make Any throw.
            return JObject.Parse(result)["value"].Any();
        }

        /// <summary>
        /// Gets the projectlist from an environment
        /// </summary>
        /// <param name="environmentId">The environment ID of the dataverse we're looking at</param>
        /// <returns>A JSON list of projects</returns>
        public JObject GetProjectList(string environmentId)
        {
            var serviceClient = GetEnvironmentServiceClient(environmentId);

            // Reads every project with its owning team's directory object id. It expands only the
            // primary external project links, so each project lists at most its primary links.
            var result = serviceClient.ExecuteWebRequest(HttpMethod.Get, "sensei_projects?$expand=owningteam($select=azureactivedirectoryobjectid),sensei_externalproject_project_sensei_pro($select=sensei_name,sensei_url,_sensei_externalsystem_value,sensei_externalprojectidentifier;$filter=sensei_isprimary eq true)&$select=sensei_name,sensei_description,sensei_projectid", null, null).Content.ReadAsStringAsync().Result;

            // The parsed OData response keeps the rows under its value property.
            return JObject.Parse(result);
        }

        /// <summary>
        /// Performs a WhoAmI request and returns the result as an entity reference to the systemuser object
        /// </summary>
        /// <returns></returns>
        public EntityReference WhoAmI()
        {
            // Executes WhoAmI and wraps the returned UserId as a reference to the systemuser
            // table.
            WhoAmIResponse response = (WhoAmIResponse)OrgService.Execute(new WhoAmIRequest());

            return new EntityReference("systemuser", response.UserId);
        }

        /// <summary>
        /// Gets a system users information record as an Entity object
        /// </summary>
        /// <param name="userId">The GUID of the user to fetch</param>
        /// <returns>An entity object or null</returns>
        public Entity GetSystemUserInfo(Guid userId)
        {
            var querySystemUsers = new QueryExpression("systemuser")
            {
                ColumnSet = new ColumnSet("domainname")
            };

            // Filters on the primary key, so the result holds at most one user, read with
            // domainname only.
            var conditionExpression = new ConditionExpression("systemuserid", ConditionOperator.Equal, userId);
            querySystemUsers.Criteria.AddCondition(conditionExpression);
            var results = OrgService.RetrieveMultiple(querySystemUsers);

            if (results.Entities.Count > 0)
            {
                return results.Entities.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Get a reference to the Sensei_project record
        /// </summary>
        /// <param name="ProjectId"></param>
        /// <returns></returns>
        public EntityReference GetProjectReference(string ProjectId)
        {
            var queryProjects = new QueryExpression("sensei_project")
            {
                ColumnSet = new ColumnSet(true)
            };

            // new Guid throws a FormatException for a string that is not a GUID, before any
            // request is sent.
            var conditionExpression = new ConditionExpression("sensei_projectid", ConditionOperator.Equal, new Guid(ProjectId));
            queryProjects.Criteria.AddCondition(conditionExpression);
            var results = OrgService.RetrieveMultiple(queryProjects);

            if (results.Entities.Count > 0)
            {
                // Only the reference, meaning the logical name and id, is returned from the
                // matched row.
                return results.Entities.FirstOrDefault().ToEntityReference();
            }
            return null;
        }

        /// <summary>
        /// Gets a project by its ID
        /// </summary>
        /// <param name="VeltebexProjectId">GUID of the Veltebex project to load</param>
        /// <returns>Entity, or NULL</returns>
        public async Task<Entity> GetProjectByIdAsync(Guid VeltebexProjectId, ColumnSet columnSet)
        {
            // The caller's ColumnSet decides which columns come back. LinkProject asks only for
            // sensei_name and then updates the entity it receives.
            var queryProjects = new QueryExpression("sensei_project")
            {
                ColumnSet = columnSet
            };

            var conditionExpression = new ConditionExpression("sensei_projectid", ConditionOperator.Equal, VeltebexProjectId);
            queryProjects.Criteria.AddCondition(conditionExpression);

            var results = await ServiceClient.RetrieveMultipleAsync(queryProjects);

            // Returns null when no project has that id.
            return results.Entities.Count > 0 ? results.Entities.FirstOrDefault() : null;
        }

        /// <summary>
        /// Gets external system records from the specific Dataverse
        /// </summary>
        /// <param name="environmentId"></param>
        /// <returns></returns>
        public EntityCollection GetExternalSystems(string environmentId)
        {
            // Queries the given environment's own connection rather than ServiceClient, so it
            // reads another environment's external systems.
            ServiceClient serviceClient = GetEnvironmentServiceClient(environmentId);
            var queryExternalSystems = new QueryExpression("sensei_externalsystem")
            {
                ColumnSet = new ColumnSet("sensei_externalsystemid", "sensei_name", "sensei_iconurl")
            };

            return serviceClient.RetrieveMultiple(queryExternalSystems);
        }

        /// <summary>
        /// Fire away a Fetch XML request and get every page of results returned
        /// </summary>
        /// <param name="fetchXmlQuery"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<EntityCollection> GetAllRecordsWithFetchXML(string fetchXmlQuery, CancellationToken cancellationToken)
        {
            // 5000 is the largest page Dataverse returns for one request.
            int recordsPerPage = 5000; // Set the number of records per page
            int pageNumber = 1;

            // No cookie is sent for the first page. Each later page sends the cookie returned by
            // the page before it.
            var pagingCookie = (string)null;

            var entities = new List<Entity>();

            do
            {
                // Check if the operation is canceled
                cancellationToken.ThrowIfCancellationRequested();

                // Utils.Utilities.CreateXml builds each page request from the unchanged base
                // query, the current cookie, the page number and the page size.
                var pagedFetchXmlQuery = Utils.Utilities.CreateXml(fetchXmlQuery, pagingCookie, pageNumber, recordsPerPage);
                try
                {
                    EntityCollection response = await ServiceClient.RetrieveMultipleAsync(new FetchExpression(pagedFetchXmlQuery), cancellationToken);

                    if (response.Entities.Count > 0)
                    {
                        entities.AddRange(response.Entities.ToList());
                    }

                    // The loop ends on the first response without MoreRecords. For 12,000 matching
                    // rows it requests pages 1, 2 and 3 and collects 5000, 5000 and 2000 rows.
                    if (response.MoreRecords)
                    {
                        pageNumber++;
                        pagingCookie = response.PagingCookie;
                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    throw;
                }

            } while (true);

            // All pages are merged into one collection in the order they arrived.
            return new EntityCollection(entities);
        }

        /// <summary>
        /// Gets the environments connected
        /// </summary>
        /// <param name="environmentId"></param>
        /// <returns></returns>
        ServiceClient GetEnvironmentServiceClient(string environmentId)
        {
            // A connection made earlier for this environment is returned as is, skipping sign-in.
            if (serviceClients.ContainsKey(environmentId))
            {
                return serviceClients[environmentId];
            }

            // First throws when no discovered environment has this id. The organization service
            // endpoint of the match becomes the connection URL.
            var orgUri = _environments.Where(e => e.EnvironmentId == environmentId).First().Endpoints[EndpointType.OrganizationDataService];
            // The OAuth connection reuses the discovered Username, the same AppId and the same
            // redirect. LoginPrompt=Never means it fails instead of showing a sign-in prompt when
            // no usable token exists.
            var serviceClient = new ServiceClient(
                $"AuthType=OAuth;Url={orgUri};" +
                $"Username={Username};" +
                $"RedirectUri={RedirectURI.AbsoluteUri};" +
                $"AppId={AppId};" +
                $"LoginPrompt=Never");
            // With affinity cookies off, requests are not pinned to one server node. UseWebApi
            // false keeps SDK calls on the organization service protocol.
            serviceClient.EnableAffinityCookie = false;
            serviceClient.UseWebApi = false;

            // Cached only after successful construction, so a connection that failed to build is
            // attempted again on the next call.
            serviceClients.Add(environmentId, serviceClient);

            return serviceClient;
        }


        /// <summary>
        /// Converts the JSON state string to T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        T Deserialize<T>(string json)
        {
            try
            {
                // Null or empty text returns default(T), for example null for a class or 0 for an
                // int.
                if (!string.IsNullOrEmpty(json))
                {
                    var ser = new DataContractJsonSerializer(typeof(T));

                    // The string is encoded as UTF-16. The JSON reader detects UTF-8 or UTF-16
                    // input on its own, so text written by SaveConfig reads back correctly.
                    using (var memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                    {
                        return (T)ser.ReadObject(memoryStream);
                    }
                }

                return default;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(Deserialize), ex);
                throw;
            }
        }


        /// <summary>
        /// Gets the organization information for telemetry reporting
        /// </summary>
        /// <returns>An entity object of information or null if not found</returns>
        public Entity GetOrganizationInfo()
        {
            try
            {
                var query = new QueryExpression("organization")
                {
                    ColumnSet = new ColumnSet("name")
                };
                // An inner join to the solution named below means no row comes back when that
                // solution is absent. Otherwise the organization name arrives with
                // Solution.solutionid, Solution.uniquename and Solution.version.
                var solutionLink = query.AddLink("solution", "organizationid", "organizationid");
                solutionLink.EntityAlias = "Solution";
                solutionLink.Columns.AddColumns("solutionid", "uniquename", "version");
                solutionLink.LinkCriteria.AddCondition("uniquename", ConditionOperator.Equal, "SenseiProjectIndependent");

                // A synchronous call on ServiceClient, so it blocks the caller.
                var orgInfo = ServiceClient.RetrieveMultiple(query);
                return orgInfo.Entities.Count > 0 ? orgInfo.Entities.First() : null;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetOrganizationInfo), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the organization URL using a call to the RetrieveCurrentOrganizationRequest API
        /// </summary>
        /// <returns></returns>
        public string GetOrganizationURL()
        {
            try
            {
                // The URL is looked up on the first call and cached in UriString. Null and empty
                // both count as not yet known, and any value set from outside is returned
                // unchanged.
                if (UriString == null || UriString.Length == 0)
                {
                    var request = new RetrieveCurrentOrganizationRequest();
                    var response = (RetrieveCurrentOrganizationResponse)OrgService.Execute(request);
                    // Takes the web application endpoint, the address used to open the environment
                    // in a browser.
                    var res = response.Detail.Endpoints[Microsoft.Xrm.Sdk.Organization.EndpointType.WebApplication];
                    UriString = res;
                    return res;
                }
                return UriString;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetOrganizationURL), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the sprints linked to a particular Veltebex project
        /// </summary>
        /// <param name="VeltebexProjectId">Veltebex project ID to filter by</param>
        /// <returns></returns>
        public Task<EntityCollection> GetSprintsByProject(Guid VeltebexProjectId)
        {
            try
            {
                // A new QueryExpression starts with an empty ColumnSet, so the wanted columns are
                // added to it one by one.
                var query = new QueryExpression("sensei_sprint");
                query.ColumnSet.AddColumns("sensei_sprintid", "sensei_name", "sensei_start", "sensei_finish");
                query.Criteria.AddCondition("sensei_project", ConditionOperator.Equal, VeltebexProjectId);

                return ServiceClient.RetrieveMultipleAsync(query);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetSprintsByProject), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets buckets linked to the project
        /// </summary>
        /// <param name="VeltebexProjectId">The Veltebex project to filter by</param>
        /// <returns></returns>
        public Task<EntityCollection> GetBucketsByProject(Guid VeltebexProjectId)
        {
            try
            {
                // Same pattern as the sprint query: explicit columns and a filter on the project
                // lookup.
                var query = new QueryExpression("sensei_bucket");
                query.ColumnSet.AddColumns("sensei_bucketid", "sensei_name", "sensei_externalid", "sensei_order");
                query.Criteria.AddCondition("sensei_project", ConditionOperator.Equal, VeltebexProjectId);

                return ServiceClient.RetrieveMultipleAsync(query);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetBucketsByProject), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the task dependencies for a particular Veltebex project
        /// </summary>
        /// <param name="VeltebexProjectId"></param>
        /// <returns></returns>
        public Task<EntityCollection> GetTaskDependenciesByProject(Guid VeltebexProjectId)
        {
            try
            {
                // The same feature-flag switch as the task and assignment queries: sensei_hash is
                // read only when the flag is on.
                var columns = Utils.FeatureFlag.TestFeature(Utils.FeatureFlag.DELTA_HASH_FEATURE)
                    ? new List<string> { "sensei_taskdependencyid", "sensei_task", "sensei_taskdependency", "sensei_hash", "sensei_name", "sensei_offset" }
                    : new List<string> { "sensei_taskdependencyid", "sensei_task", "sensei_taskdependency", "sensei_name", "sensei_offset" };

                var query = new QueryExpression("sensei_taskdependency")
                {
                    ColumnSet = new ColumnSet(columns.ToArray())
                };
                // An inner join to the dependency's task combined with the project condition on
                // the link. Only dependencies whose task belongs to the project are returned.
                LinkEntity taskLink = query.AddLink("sensei_task", "sensei_task", "sensei_taskid");
                taskLink.EntityAlias = "Task";

                taskLink.LinkCriteria.AddCondition("sensei_project", ConditionOperator.Equal, VeltebexProjectId);

                return ServiceClient.RetrieveMultipleAsync(query);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(GetTaskDependenciesByProject), ex);
                throw;
            }
        }

        /// <summary>
        /// Removes a project's tasks in three stages. Parent links are cleared first, then
        /// dependencies are deleted, then the tasks themselves. When the tasks are finally deleted
        /// in parallel, none is still referenced as a parent or by a dependency row.
        /// </summary>
        public async Task DeleteTasksAsync(Guid veltebexProjectId, IProgress<LoadingInput> formUpdater)
        {
            try
            {
                // A retrieved entity only contains attributes that have a value, so this keeps
                // just the tasks that actually have a parent.
                var tasksWithParents = (await GetExternalTasksById(veltebexProjectId)).Entities.Where(t => t.Contains("sensei_parenttask")).ToList();

                foreach (var task in tasksWithParents)
                {
                    // Setting the lookup to null clears it when the entity is sent in the update.
                    task["sensei_parenttask"] = null;
                }

                // UpdateEntitiesAsync only logs per-task failures, so deletion goes ahead even if
                // some parent links could not be cleared.
                await UpdateEntitiesAsync(tasksWithParents, formUpdater, Resources.DataverseService_RemoveTaskHierarchy);

                // The queries are passed as factories, so each runs only after the previous stage
                // has finished and sees the data as it stands then.
                await DeleteEntitiesAsync(async () => await GetTaskDependenciesByProject(veltebexProjectId), formUpdater, Resources.DataverseService_DeleteTaskAsyncDependency);
                await DeleteEntitiesAsync(async () => await GetExternalTasksById(veltebexProjectId), formUpdater, Resources.DataverseService_DeleteTaskAsyncTask);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(DeleteTasksAsync), ex);
                throw;
            }
        }

        /// <summary>
        /// Fetches the records through the factory, then deletes them with as many parallel calls
        /// as the client recommends. An empty result does nothing.
        /// </summary>
        public async Task DeleteEntitiesAsync(Func<Task<EntityCollection>> getEntitiesFunc, IProgress<LoadingInput> progressUpdater, string loadingMessage, CancellationToken cancellationToken = default)
        {
            try
            {
                var entities = await getEntitiesFunc();

                if (entities.Entities.Count > 0)
                {
                    var counter = 0;
                    var totalEntities = entities.Entities.Count;

                    await Utilities.ForEachAsync(entities.Entities, ServiceClient.RecommendedDegreesOfParallelism, async entity =>
                    {
                        try
                        {
                            // The shared counter is incremented atomically, so each delete gets
                            // its own number. Progress reads like "message - 3/10", although with
                            // parallel calls the reports can arrive out of order.
                            Interlocked.Increment(ref counter);
                            progressUpdater?.Report(new LoadingInput(true, $"{loadingMessage} - {counter}/{totalEntities}"));
                            // Deletes by logical name and id, so only those two values of each
                            // fetched entity are used.
                            await ServiceClient.DeleteAsync(entity.LogicalName, entity.Id, cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            // A failed delete is logged with its id and table and then rethrown,
                            // unlike a failed update below.
                            ApplicationInsights.TrackException(nameof(DataverseService), $"Failed to delete entity {entity.Id} of type {entity.LogicalName}", ex);
                            throw;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(DataverseService), "DeleteRecordsAsync", ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously updates a list of entities using the ServiceClient.
        /// </summary>
        /// <param name="entities">The list of entities to be updated.</param>
        /// <param name="progressUpdater">An object that reports the progress of the update operation.</param>
        /// <param name="cancellationToken">A token to cancel the operation if needed.</param>
        public async Task UpdateEntitiesAsync(List<Entity> entities, IProgress<LoadingInput> progressUpdater, string loadingMessage, CancellationToken cancellationToken = default)
        {
            try
            {
                // An empty list returns at once without touching the server.
                if (entities.Count > 0)
                {
                    var counter = 0;
                    var totalEntities = entities.Count;

                    await Utilities.ForEachAsync(entities, ServiceClient.RecommendedDegreesOfParallelism, async entity =>
                    {
                        try
                        {
                            // The same atomic counter and progress format as in
                            // DeleteEntitiesAsync.
                            Interlocked.Increment(ref counter);
                            progressUpdater?.Report(new LoadingInput(true, $"{loadingMessage} - {counter}/{totalEntities}"));

                            // Each entity is sent as it stands, so only the attributes it contains
                            // are changed on the server.
                            await ServiceClient.UpdateAsync(entity, cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            // Handle/log the exception for this specific entity
                            ApplicationInsights.TrackException(nameof(DataverseService), $"Failed to update entity {entity.Id} of type {entity.LogicalName}", ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Handle/log any errors that occur during the update
                ApplicationInsights.TrackException(nameof(DataverseService), nameof(UpdateEntitiesAsync), ex);
                // Rethrows failures that escape the per-entity handler, for example from
                // ForEachAsync itself, after logging them.
                throw;
            }
        }
    }
}

#pragma warning restore CA1416 // Validate platform compatibility
