/*
 * Uploads the active Microsoft Project file to Dataverse as a document attached to its connected
 * project record. UploadProjectFile saves the project and reads its bytes. A local file is copied
 * to a temporary path and read from there; any other path is treated as a URL and downloaded
 * through Microsoft Graph. The bytes are then base64-encoded and sent to the sensei_createdocument
 * custom API. For the Graph download, the code builds a bearer-token client, finds the file's
 * drive item id from the shape of its URL, and downloads the content, with SendGraphRequest
 * sending every GET. Progress bars are updated at each step, and a timer adds pseudo progress
 * while the work runs.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Utils;
using Constants = Veltebex.AddIn.Utils.Constants;
using Veltebex.Properties;

using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Kiota.Http.HttpClientLibrary;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

using Office = Microsoft.Office.Core;
using MSProject = Microsoft.Office.Interop.MSProject;
using Timer = System.Timers.Timer;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// Holds no per-upload state, so each call to UploadProjectFile builds its own temp path and
    /// timer.
    /// </summary>
    public class ProjectUploadService : IProjectUploadService
    {
        private readonly IDataverseService service;
        private readonly IProgressService progressService;
        /// <summary>
        /// Progress value passed with the save and upload step messages before the final 100.
        /// </summary>
        private readonly int DefaultLoadingValue = 25;

        public ProjectUploadService(IDataverseService service, IProgressService progressService)
        {
            this.service = service;
            this.progressService = progressService;
        }

        /// <summary>
        /// Returns no task, so callers cannot await it. Failures inside the try are handled by the
        /// catch blocks, and the finally block always marks the task completed at 100, even after
        /// an error.
        /// </summary>
        public async void UploadProjectFile()
        {
            var processTask = progressService.InitialiseProcessTask((int)LoadingScreenTask.PublishMPP, Resources.PublishService_Status_Processing);
            var proj = Globals.VeltebexAddIn.Application.ActiveProject;
            // FullName is either a local file path or a URL for a cloud-stored file, and
            // IsLocalPath tells the two apart.
            string projectPath = proj.FullName;

             String tempDir = System.IO.Path.GetTempPath();
             // A GUID-based name with an .mpp extension keeps concurrent uploads from colliding on
             // the same temp file.
             String tempFileName = System.IO.Path.ChangeExtension(System.Guid.NewGuid().ToString(), "mpp");
             String tempFilePath = System.IO.Path.Combine(tempDir, tempFileName);

            // Enabled is true at construction, so ticks every 1000 ms start before the save. The
            // later Start call only keeps it running.
            var pseudoProgressTimer = new Timer
            {
                Interval = 1000,
                Enabled = true
            };
            pseudoProgressTimer.Elapsed += progressService.PseudoProgressTaskBar;

            try
            {
                progressService.UpdateProgressBars(processTask, Resources.PublishService_ProcessTask_PublishMPP_Save, Resources.PublishService_Status_Processing, DefaultLoadingValue);
                // Saving first makes the uploaded bytes match what is open in Project.
                Globals.VeltebexAddIn.Application.FileSave();

                progressService.UpdateProgressBars(processTask, Resources.PublishService_ProcessTask_PublishMPP_Upload, Resources.PublishService_Status_Processing, DefaultLoadingValue);
                pseudoProgressTimer.Start();


                if (!IsLocalPath(projectPath))
                {
                    // fileData is null when GetOneDriveSharePointFile fails. In that case the null
                    // base64String is still sent to the custom API.
                    var fileData = await GetOneDriveSharePointFile(projectPath);
                    var base64String = fileData == null ? null : Convert.ToBase64String(fileData);
                    // The Guid constructor throws if the ConnectedProjectId property is not a
                    // GUID. That exception lands in the general catch, which shows a message to
                    // the user.
                    var projectId = new Guid(Utilities.ReadDocumentProperty(MSProjectProperties.ConnectedProjectId.ToString(), proj));
                    // If the MPP key is absent, TryGetValue leaves documentSectionType null, and
                    // null is passed as the parameter.
                    Constants.DocumentSectionType.TryGetValue(DocumentSectionType.MPP.ToString(), out OptionSetValue documentSectionType);

                    var parameters = new ParameterCollection()
                    {
                        {"documentProperties", "docProps" },
                        {"documentSectionType", documentSectionType },
                        {"entityId", projectId },
                        {"entityName", ReferenceType.sensei_project.ToString() },
                        {"fileData", base64String}
                    };

                    await service.InvokeCustomApi(CustomAPIs.sensei_createdocument.ToString(), parameters);
                }
                else
                {
                    // The temp copy is read instead of the project path and is always deleted in
                    // the finally block.
                    File.Copy(projectPath, tempFilePath);
                    var fileData = File.ReadAllBytes(tempFilePath);
                    var base64String = fileData == null ? null : Convert.ToBase64String(fileData);
                    var projectId = new Guid(Utilities.ReadDocumentProperty(MSProjectProperties.ConnectedProjectId.ToString(), proj));
                    Constants.DocumentSectionType.TryGetValue(DocumentSectionType.MPP.ToString(), out OptionSetValue documentSectionType);
                    var parameters = new ParameterCollection()
                    {
                        {"documentProperties", "docProps" },
                        {"documentSectionType", documentSectionType },
                        {"entityId", projectId },
                        {"entityName", ReferenceType.sensei_project.ToString() },
                        {"fileData", base64String}
                    };

                    await service.InvokeCustomApi(CustomAPIs.sensei_createdocument.ToString(), parameters);
                }
            }
            catch (NotImplementedException ex)
            {
                ApplicationInsights.TrackException("PublishService", "UploadSaveFile", ex);
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                // Faults with this error code are dropped with no log or message. All other
                // Dataverse faults are logged to Application Insights without being shown to the
                // user.
                if (ex.Detail.ErrorCode != -2147220715)
                {
                    var log = new StringBuilder();

                    ex.Detail.ErrorDetails.TryGetValue("Plugin.OriginalException", out object originalException);
                    ex.Detail.ErrorDetails.TryGetValue("Plugin.ExceptionFromPluginExecute", out object pluginException);

                    // Plugin details are added only when both entries exist and are strings. Code,
                    // message and trace are always appended.
                    if (originalException is string && pluginException is string)
                    {
                        log.Append(String.Format("Error:{0}\n{1}\n", originalException, pluginException));
                    }

                    log.Append(String.Format("Code:{0}\nMessage:{1}\nTrace:{2}", ex.Detail.ErrorCode, ex.Detail.Message, ex.Detail.TraceText));

                    ExceptionHandlerService.HandleException(new VeltebexCustomException("ProjectUploadService_ErrorUploadProcess"), GetType().Name, MethodBase.GetCurrentMethod().Name, displayMessage: false, logAppInsights: true, log.ToString());
                }
            }
            catch (TimeoutException ex)
            {
                // Timeouts log the stack trace as well as the message, and the error is shown to
                // the user.
                var exception = $"Message:{ex.Message}" +
                        $"\nStackTrace:{ex.StackTrace}";

                ExceptionHandlerService.HandleException(new VeltebexCustomException("ProjectUploadService_ErrorUploadProcess"), GetType().Name, MethodBase.GetCurrentMethod().Name, displayMessage: true, logAppInsights: true, exception);
            }
            catch (Exception ex)
            {
                var exception = $"Message:{ex.Message}";

                ExceptionHandlerService.HandleException(new VeltebexCustomException("ProjectUploadService_ErrorUploadProcess"), GetType().Name, MethodBase.GetCurrentMethod().Name, displayMessage: true, logAppInsights: true, exception);
            }
            finally
            {
                // Stopping the timer before the final update keeps a late pseudo-progress tick
                // from landing after the completed status.
                pseudoProgressTimer.Stop();
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
                    
                progressService.UpdateProgressBars(processTask, Resources.PublishService_ProcessTask_PublishMPP + " - " + Resources.PublishService_Status_Completed, Resources.PublishService_Status_Completed, 100, true);
            }
        }


        private bool IsLocalPath(string p){
            return new Uri(p).IsFile;
        }

        /// <summary>
        /// Any failure, whether from token acquisition or from Graph, shows a warning and returns
        /// null instead of throwing.
        /// </summary>
        private async Task<byte[]> GetOneDriveSharePointFile(string originalPath)
        {
            try
            {
                var projController = Globals.VeltebexAddIn.GetProjectController(Globals.VeltebexAddIn.Application.ActiveProject);
                var serviceClient = projController.ServiceClient;

                var authService = new AuthenticationService();
                // Result blocks until the Graph token is acquired for the connected tenant and
                // current user.
                var authResult = authService.AcquireGraphToken(serviceClient.TenantId, projController.CurrentUser).Result;

                var tokenProvider = new TokenProvider(authResult.AccessToken);

                var authProvider = new BaseBearerTokenAuthenticationProvider(tokenProvider);
                // Every request from this client carries the acquired access token as a bearer
                // header.
                var graphClient = new GraphServiceClient(new HttpClientRequestAdapter(authProvider));

                return await RetrieveDataFromGraph(graphClient, originalPath);
            }
            catch (Exception)
            {
                ExceptionHandlerService.HandleException($"This Microsoft project file is stored in an unsupported location and cannot " +
                "be used to provide time-phased data.", "Unsupported Location", MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                return null;
            }
        }

        /// <summary>
        /// Picks one of three URL shapes to find the file's item id, then downloads its content.
        /// The path needs at least two segments, because drivePath uses the first two.
        /// </summary>
        private async Task<byte[]> RetrieveDataFromGraph(GraphServiceClient graphClient, string originalPath)
        {
            var uri = new Uri(originalPath);
            string siteDomain = uri.Host;
            string fileName = Path.GetFileName(originalPath);
            // Single quotes are doubled to form an OData string literal, then the name is
            // percent-escaped. For example, Q1's plan.mpp becomes Q1''s plan.mpp before escaping.
            string fileNameEncoded = Uri.EscapeDataString(fileName.Replace("'", "''"));

            // LocalPath is unescaped. For /sites/Team/Shared Documents/Plans/a.mpp this gives
            // ["sites", "Team", "Shared Documents/Plans/a.mpp"], so drivePath is sites/Team.
            var pathSegments = uri.LocalPath.TrimStart('/').Split(new[] { '/' }, 3);
            var drivePath = pathSegments[0] + "/" + pathSegments[1];
            string filePath = pathSegments.Length > 2 ? pathSegments[2] : null;

            string fileId = string.Empty;
            string folderPath = string.Empty;
            string downloadUrl = string.Empty;

            // This branch matches URLs whose path begins with the library, such as /Shared
            // Documents/Plans/a.mpp, where drivePath is Shared Documents/Plans.
            if (drivePath.Contains("Shared Documents/")){
                string decodedPath = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
                folderPath = decodedPath.Replace("Shared Documents/", string.Empty);
                // Continuing the example: Plans/a.mpp loses the file name and trailing slash,
                // leaving Plans.
                folderPath = folderPath.Substring(0, folderPath.Length - fileName.Length).TrimEnd('/');

                var encodedSegments = Uri.EscapeDataString(folderPath);
                var query = $"https://graph.microsoft.com/v1.0/sites/{uri.Host}/drive/root:/{encodedSegments}:/children?$filter=name eq '{fileNameEncoded}'&$select=id";

                var response = await SendGraphRequest<DriveItemCollectionResponse>(graphClient, query);

                // If the filtered query finds nothing, the whole folder is listed and matched by
                // exact name.
                fileId = response.Value.Count == 0
                    ? await FindFileIdWithinDirectory(graphClient, $"https://graph.microsoft.com/v1.0/sites/{uri.Host}/drive/root:/{encodedSegments}", fileName)
                    : response.Value.FirstOrDefault().Id;

                downloadUrl = $"https://graph.microsoft.com/v1.0/sites/{siteDomain}/drive/items/{fileId}/content";
            }

            else if (uri.Host.Contains("-my.sharepoint.com")) {
                // For /personal/u_t_com/Documents/Folder/a.mpp, the split gives ["", "personal",
                // "u_t_com", "Documents", "Folder", "a.mpp"]. personal is at index 1, so
                // relativeInit is 4.
                var pathSubset = uri.AbsolutePath.Split('/');
                var indexOfPersonal = Array.IndexOf(pathSubset, "personal");
                var relativeInit = indexOfPersonal + 3;

                // When there is no segment after the library, fileId and downloadUrl keep their
                // empty values.
                if (relativeInit < pathSubset.Length)
                {
                    // The join starts at index 4 with count 6 - 5 = 1, giving Folder. This skips
                    // the user and library segments and drops the file name. The path comes from
                    // AbsolutePath, so it stays escaped.
                    folderPath = $"https://graph.microsoft.com/v1.0/me/drive/root:/{string.Join("/", pathSubset, relativeInit, pathSubset.Length - (relativeInit+1))}";
                    var query = $"{folderPath}:/children/?$filter=name eq '{fileNameEncoded}'&$select=id";

                    var response = await SendGraphRequest<DriveItemCollectionResponse>(graphClient, query);

                    fileId = response.Value.Count == 0
                        ? await FindFileIdWithinDirectory(graphClient, folderPath, fileName)
                        : response.Value.FirstOrDefault().Id;

                    downloadUrl = $"https://graph.microsoft.com/v1.0/me/drive/items/{fileId}/content";
                }
            }
            else
            {
                string sharePointSiteUrl = $"https://graph.microsoft.com/v1.0/sites/{siteDomain}:/{drivePath}?$select=id";
                var response = await SendGraphRequest<Site>(graphClient, sharePointSiteUrl);

                // A Graph site id is a comma-separated triple of host, site collection id and web
                // id. Index 1 takes the site collection id.
                var siteId = response.Id.Split(',')[1];

                string query = $"https://graph.microsoft.com/v1.0/sites/{siteId}/drives" +
                     $"?$filter=webUrl eq 'https://{siteDomain}/{drivePath}'" +
                     $"&$select=id";

                var fileResponse = await SendGraphRequest<DriveCollectionResponse>(graphClient, query);
                var driveId = fileResponse.Value.FirstOrDefault()?.Id;

                if (driveId == null)
                {
                    throw new Exception("Drive ID not found.");
                }

                // For Shared Documents/Plans/a.mpp, the substring runs from the first slash to the
                // last slash inclusive, giving /Plans/. The library segment is dropped.
                int startIndex = filePath.IndexOf('/');
                int lastSlashIndex = filePath.LastIndexOf('/');

                var childrenPath = "root/children" + filePath.Substring(startIndex, lastSlashIndex - startIndex + 1);
                var parts = childrenPath.Split('/').ToList();

                // Continuing the example: root/children/Plans/ splits into ["root", "children",
                // "Plans", ""]. Only Plans gains /children, which yields
                // root/children/Plans/children/.
                for (int i = 1; i < parts.Count; i++){
                    if (!parts[i].EndsWith("children", StringComparison.OrdinalIgnoreCase) && parts[i] != string.Empty)
                    {
                        parts[i] += "/children";
                    }
                }

                var relativePath = string.Join("/", parts);
                var url = $"https://graph.microsoft.com/v1.0/drives/{driveId}/{relativePath}" +
                          $"?$filter=name eq '{fileNameEncoded}'" +
                          $"&$select=id";

                fileResponse = await SendGraphRequest<DriveCollectionResponse>(graphClient, url);

                fileId = fileResponse.Value.FirstOrDefault().Id;

                downloadUrl = $"https://graph.microsoft.com/v1.0/drives/{driveId}/items/{fileId}/content";
            }

            // The whole download is buffered in memory, so the returned array holds the full file.
            using var fileStream = await SendGraphRequest<Stream>(graphClient, downloadUrl);
            using (var memoryStream = new MemoryStream())
            {
                await fileStream.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Lists every child of the folder and compares names with case-sensitive equality. An
        /// empty string means no match.
        /// </summary>
        private async Task<string> FindFileIdWithinDirectory(GraphServiceClient graphClient, string pathUrl, string fileName)
        {
            //handle no match with subsequent queries
            var response = await SendGraphRequest<DriveItemCollectionResponse>(graphClient, $"{pathUrl}:/children?$select=name");
            return response.Value.FirstOrDefault(item => item.Name == fileName)?.Id ?? string.Empty;
        }

        /// <summary>
        /// The caller chooses the response type through T. Each supported type maps to its Kiota
        /// parse factory, and Stream uses SendPrimitiveAsync.
        /// </summary>
        private async Task<T> SendGraphRequest<T>(GraphServiceClient graphClient, string requestUrl)
        {
            // Mapping 4XX and 5XX to ODataError makes any error status throw. That error is caught
            // below as ApiException.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
                {
                    { "4XX", Microsoft.Graph.Models.ODataErrors.ODataError.CreateFromDiscriminatorValue },
                    { "5XX", Microsoft.Graph.Models.ODataErrors.ODataError.CreateFromDiscriminatorValue }
                };

            // The full URL, query string included, is used as the template, so no template
            // parameters are expanded.
            var requestInformation = new RequestInformation
            {
                HttpMethod = Method.GET,
                UrlTemplate = requestUrl,
            };

            try
            {
                if (typeof(T) == typeof(DriveItemCollectionResponse))
                {
                    return (T)(object)await graphClient.RequestAdapter.SendAsync(
                        requestInformation,
                        DriveItemCollectionResponse.CreateFromDiscriminatorValue,
                        errorMapping);
                }
                else if (typeof(T) == typeof(Microsoft.Graph.Models.DriveItem))
                {
                    return (T)(object)await graphClient.RequestAdapter.SendAsync(
                        requestInformation,
                        Microsoft.Graph.Models.DriveItem.CreateFromDiscriminatorValue,
                        errorMapping);
                }
                else if (typeof(T) == typeof(DriveCollectionResponse))
                {
                    return (T)(object)await graphClient.RequestAdapter.SendAsync(
                        requestInformation,
                        DriveCollectionResponse.CreateFromDiscriminatorValue,
                        errorMapping);
                }
                else if (typeof(T) == typeof(Site))
                {
                    return (T)(object)await graphClient.RequestAdapter.SendAsync(
                        requestInformation,
                        Microsoft.Graph.Models.Site.CreateFromDiscriminatorValue,
                        errorMapping);
                }
                else if (typeof(T) == typeof(Stream))
                {
                    return (T)(object)await graphClient.RequestAdapter.SendPrimitiveAsync<Stream>(
                        requestInformation, errorMapping);
                }
            }
            catch (ApiException ex)
            {
                // Warns the user, then rethrows, so GetOneDriveSharePointFile still sees the
                // failure and returns null.
                ExceptionHandlerService.HandleException("An error occurred while publishing OneDrive/SharePoint file to Veltebex, time-phased data may be effected", "API Exception Occurred", MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                throw new ApiException("API Exception Occurred", ex);
            }
            // Reached only when T is none of the five handled types.
            throw new InvalidOperationException("Unsupported return type.");
        }
    }
}
