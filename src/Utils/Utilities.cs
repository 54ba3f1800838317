/*
 * Collects static helpers for a Microsoft Project add-in connected to Dataverse: custom document
 * properties on the open plan, fuzzy matching of local resources to server records, JSON to and
 * from files and strings, FetchXML paging, timing, a registry-stored environment id, message boxes
 * built from resources, WinForms state, and downloading the release manifest. The connection-aware
 * getters read the active project's ProjectController from Globals.VeltebexAddIn. They go through
 * GetOrDefault and TryGetConnectedController, so they fall back to defaults once
 * CleanUpServerSideUnlink clears IsConnected. DisableActiveFormControls and RestoreControls are
 * used as a pair through the dictionary the first returns. ManifestBaseUrl is mutable static state
 * read by DownloadManifest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Xrm.Sdk;
using Microsoft.PowerPlatform.Dataverse.Client;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Models;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using Microsoft.Office.Core;
using Project = Microsoft.Office.Interop.MSProject.Project;

namespace Veltebex.AddIn.Utils
{
    public class Utilities
    {
        public static string GetProjectId(Project activeProject)
        {
            // Looks for an id already stored as a custom property on the plan. An id generated
            // below is not saved here, so each call on a plan without the property returns a
            // different value until a caller stores one with SetDocumentProperty.
            string ExistingProjectId = ReadDocumentProperty("ProjectId", activeProject);
            if (ExistingProjectId == null || ExistingProjectId == string.Empty)
            {
                string guid = Guid.NewGuid().ToString();
                return "ProjectDesktop_" + guid;
            }

            return ExistingProjectId;
        }

        public static Tuple<string, Entity> FuzzyMatch(ResourceMapping mapping, Dictionary<string, Entity> resources)
        {
            string guid = string.Empty;
            // Starting the threshold at 2 means only candidates within an edit distance of 2 can
            // match. Because the test is <=, a later entry that ties the best score replaces the
            // earlier one.
            int bestScore = 2;
            Entity bestMatch;

            foreach (KeyValuePair<string, Entity> pair in resources)
            {
                string key = pair.Key;
                Entity match = pair.Value;
                // The name is compared first; the email is compared only when the name distance is
                // worse than the current best score.
                int distance = StringExtensions.LevenshteinDistance(mapping.LocalResourceName, match.GetAttributeValue<string>("sensei_name"));
                if (distance <= bestScore)
                {
                    guid = key;
                    bestScore = distance;
                    // Records which field produced the accepted match. If nothing qualifies,
                    // mapping.Type keeps whatever value it had before the call.
                    mapping.Type = new Tuple<MatchType, MatchField>(MatchType.FuzzyMatch, MatchField.Name);
                }
                else if (mapping.LocalResourceEmail != null && mapping.LocalResourceEmail != string.Empty)
                {
                    
                    // The email comes from a linked user record, so it is read as an AliasedValue
                    // rather than a plain string attribute.
                    if (match.Attributes.Contains("User.internalemailaddress"))
                    {
                        distance = StringExtensions.LevenshteinDistance(mapping.LocalResourceEmail, (string)match.GetAttributeValue<AliasedValue>("User.internalemailaddress").Value);

                        if (distance <= bestScore)
                        {
                            guid = key;
                            bestScore = distance;
                            mapping.Type = new Tuple<MatchType, MatchField>(MatchType.FuzzyMatch, MatchField.Email);
                        }
                    }
                }
            }

            // When no candidate met the threshold, guid is still the initial value and TryGetValue
            // normally finds no entry, leaving bestMatch null.
            resources.TryGetValue(guid, out bestMatch);

            return new Tuple<string, Entity>(guid, bestMatch);
        }

        /// <summary>
        /// Discovers the <i>ProjectId</i> value for a given <i>Project</i> item.
        /// </summary>
        /// <param name="propertyName">The name of the <i>ProjectId</i> property to retrieve.</param>
        /// <param name="activeProject">The instance of the <i>Project</i> item from which to read the property value.</param>
        /// <returns>Returns a string value containing the <c>ProjectId</c> value.</returns>
        public static string ReadDocumentProperty(string propertyName, Project activeProject)
        {
            // The property collection is a COM object, so it is accessed late-bound through
            // dynamic.
            dynamic properties = activeProject.CustomDocumentProperties;

            // Loop through all custom document properties
            foreach (dynamic prop in properties)
            {
                // The name match is case-sensitive, and the first matching property wins. A
                // missing property yields null, which callers use to tell "absent" apart from a
                // stored value.
                if (prop.Name.ToString() == propertyName)
                {
                    return prop.Value.ToString();
                }
            }

            return null;
        }

        public static void SetDocumentProperty(string propertyName, Project activeProject, string value)
        {
            // A null or empty property name makes the call do nothing.
            if (!String.IsNullOrEmpty(propertyName))
            {
                dynamic properties = activeProject.CustomDocumentProperties;
                string existingValue = ReadDocumentProperty(propertyName, activeProject);
                // The property is created only when it is absent. A property that exists with an
                // empty value takes the update or delete branch instead.
                if (existingValue == null)
                {
                    // Add new property
                    properties.Add(propertyName, false,
                        MsoDocProperties.msoPropertyTypeString, value);
                }
                else
                {
                    // Update value or clear the property
                    if (string.IsNullOrEmpty(value))
                        properties[propertyName].Delete();
                    else
                        properties[propertyName].Value = value;
                }
            }
        }

        /// <summary>
        /// Prepares text for embedding in a single-quoted DataView.RowFilter literal. Quotes are
        /// doubled first, then LIKE wildcards are bracketed. Example: "O'Brien_50%" becomes
        /// "O''Brien[_]50[%]". Null or empty input is returned unchanged.
        /// </summary>
        public static string SanitizeForRowFilter(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Escape single quotes.
            input = input.Replace("'", "''");

            // Escape the '%' wildcard for LIKE clauses.
            input = input.Replace("%", "[%]");

            // Escape the '_' wildcard (for any single character) for LIKE clauses.
            input = input.Replace("_", "[_]");

            return input;
        }

        public static void WriteToJsonFile<T>(string filePath, T data)
        {
            try
            {
                // Ensure the directory exists
                string directoryPath = Path.GetDirectoryName(filePath);
                // The directory is created only when the path has a directory part. A bare file
                // name is written relative to the current directory.
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                // FileMode.Create truncates any existing file, so the previous contents are
                // replaced entirely.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    serializer.WriteObject(fileStream, data);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Failures are logged and swallowed, so the caller cannot tell whether the write
                // succeeded.
                ApplicationInsights.TrackException("Utilities", "WriteToJsonFile - I/O", ex);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException("Utilities", "WriteToJsonFile", ex);
            }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the file is missing, access
        /// is denied, or deserialization fails. Each of these cases is reported only to the
        /// console.
        /// </summary>
        public static T ReadFromJsonFile<T>(string filePath) where T : new()
        {
            // Check if the file exists
            if (!File.Exists(filePath))
            {
                Console.WriteLine($"File '{filePath}' does not exist.");
                return default(T);
            }

            try
            {
                // Create a DataContractJsonSerializer for the type T
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                {
                    // Deserialize the JSON file to an object of type T
                    return (T)serializer.ReadObject(fileStream);
                }
            }
            catch (UnauthorizedAccessException)
            {
                Console.WriteLine($"Access to the path '{filePath}' is denied.");
                return default(T);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
                return default(T);
            }
        }

        /// <summary>
        /// Attempts to retrieve the <c>ProjectController</c> for the currently active project and determine
        /// whether that controller represents an active connection.
        /// </summary>
        private static bool TryGetConnectedController(out ProjectController controller)
        {
            controller = null;

            var addIn = Globals.VeltebexAddIn;
            // The null-conditional chain lets the check below handle a missing add-in or a missing
            // active project without throwing.
            var project = addIn?.Application?.ActiveProject;

            if (addIn?.SyncContext == null || project == null)
                return false;

            controller = addIn.GetProjectController(project);
            // A controller can be returned through the out parameter while the method still
            // returns false, when it exists but is not connected.
            return controller?.IsConnected == true;
        }

        /// <summary>
        /// Resolves a value from the connected project controller; returns the provided default if no active connection exists.
        /// </summary>
        private static string GetOrDefault(Func<ProjectController, string> selector, string defaultValue)
        {
            try
            {
                // Any exception from the controller lookup or from the selector is swallowed and
                // replaced by the default, so these getters never throw for connection problems.
                return TryGetConnectedController(out var controller)
                    ? selector(controller)
                    : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static string GetOrganisationId(string defaultOrgId = "00000000-0000-0000-0000-000000000000") =>
            GetOrDefault(c => c.ServiceClient.OrganizationDetail.OrganizationId.ToString(), defaultOrgId);

        public static string GetOrgName(string defaultOrgName = "Default") =>
            GetOrDefault(c => c.ServiceClient.OrganizationDetail.UniqueName, defaultOrgName);

        public static string GetUserId(string defaultUserId = "00000000-0000-0000-0000-000000000000") =>
            GetOrDefault(c =>
            {
                // WhoAmI is a server call, so each GetUserId call makes a round trip to Dataverse.
                var response = c.DataverseService.WhoAmI();
                return response == null ? defaultUserId : response.Id.ToString();
            }, defaultUserId);

        public static string GetTenantId(string defaultTenantId = "00000000-0000-0000-0000-000000000000") =>
            GetOrDefault(c => c.ServiceClient.OrganizationDetail.TenantId, defaultTenantId);

        public static Dictionary<string, string> GetLinkedProjectDictionary()
        {
            // Unlike the getters above, this does not check the connection. The ids can be null,
            // for example after CleanUpServerSideUnlink has cleared ConnectedProjectId.
            var projectController = Globals.VeltebexAddIn.GetProjectController(Globals.VeltebexAddIn.Application.ActiveProject);
            return new Dictionary<string, string>
            {
                { "Veltebex Project Id", projectController.ConnectedProjectId },
                { "External Project Id", projectController.ProjectId }
            };
        }

        public static async Task<(double, double)> MeasureRuntimeAsync(Func<Task> task, double timeOffset = 0)
        {
            var stopWatch = Stopwatch.StartNew();
            // The continuation logs a faulted task and throws its AggregateException. Awaiting
            // then surfaces an AggregateException to the caller rather than the task's original
            // exception type.
            await task().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    ApplicationInsights.TrackException("Utilities", "MeasureRuntimeAsync - Faulted", t.Exception);
                    throw t.Exception; // Rethrow the exception to ensure errors are captured
                }
            });
            stopWatch.Stop();
            double totalTime = stopWatch.Elapsed.TotalSeconds;
            // Returns the elapsed seconds and a running total. Example: with timeOffset 1.5 and a
            // task taking 0.25 s, the result is (0.25, 1.75).
            return (totalTime, timeOffset + totalTime);
        }

        public static (double, double) MeasureRuntime(Action method, double timeOffset = 0)
        {
            var stopWatch = Stopwatch.StartNew();
            // An exception from method propagates directly, so no timing is returned in that case.
            method();
            stopWatch.Stop();
            double totalTime = stopWatch.Elapsed.TotalSeconds;
            return (totalTime, timeOffset + totalTime);
        }

        public static async Task<(double, double, T)> MeasureRuntimeAsync<T>(Func<Task<T>> task, double timeOffset = 0)
        {
            var stopWatch = Stopwatch.StartNew();
            var result = await task().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    ApplicationInsights.TrackException("Utilities", "MeasureRuntimeAsync - Faulted", t.Exception);
                    throw t.Exception; // Rethrow the exception to ensure errors are captured
                }
                // Passes the task's value through so it can be returned alongside the timing.
                return t.Result;
            });
            stopWatch.Stop();
            double totalTime = stopWatch.Elapsed.TotalSeconds;
            return (totalTime, timeOffset + totalTime, result);
        }

        /// <summary>
        /// Adds FetchXML paging attributes to the root element of a query. Pass a null cookie for
        /// the first page, then the cookie returned by the server for later pages.
        /// </summary>
        public static string CreateXml(string xml, string cookie, int page, int count)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(xml));
            // Clearing the resolver stops the reader from fetching external DTDs or entities while
            // parsing.
            reader.XmlResolver = null;
            XmlDocument doc = new XmlDocument();
            doc.Load(reader);

            XmlAttributeCollection attrs = doc.DocumentElement.Attributes;

            if (cookie != null)
            {
                XmlAttribute pagingAttr = doc.CreateAttribute("paging-cookie");
                pagingAttr.Value = cookie;
                // XmlAttributeCollection.Append replaces any existing attribute of the same name,
                // so XML already carrying paging attributes can be passed in again for the next
                // page.
                attrs.Append(pagingAttr);
            }

            XmlAttribute pageAttr = doc.CreateAttribute("page");
            pageAttr.Value = Convert.ToString(page);
            attrs.Append(pageAttr);

            XmlAttribute countAttr = doc.CreateAttribute("count");
            countAttr.Value = Convert.ToString(count);
            attrs.Append(countAttr);

            // The document is written back out through a StringWriter over this builder, and the
            // builder's text is returned.
            StringBuilder sb = new StringBuilder(1024);
            StringWriter stringWriter = new StringWriter(sb);

            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            doc.WriteTo(writer);
            writer.Close();

            return sb.ToString();
        }

        public static Object GetProperty(Object Target, Type TargetType, string PropertyName)
        {
            // Reads a named property by reflection through InvokeMember. Target is the instance
            // the property is read from.
            return TargetType.InvokeMember(PropertyName, System.Reflection.BindingFlags.GetProperty, null, Target, null);
        }

        /// <summary>
        /// Writes the environment data needed to scope sync operations for this add-in installation.
        /// This stores the EnvironmentId in the registry.
        /// </summary>
        public static void WriteEnvironmentId(string EnvironmentId)
        {
            // Writes under HKEY_CURRENT_USER, so the value is per Windows user. CreateSubKey opens
            // the key if it already exists.
            using var key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Veltebex");
            key.SetValue("EnvironmentId", EnvironmentId);
        }

        /// <summary>
        /// Reads the environment data needed to scope sync operations for this add-in installation.
        /// This returns the EnvironmentId from the registry.
        /// </summary>
        public static string ReadEnvironmentId()
        {
            using var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Veltebex");
            // Returns an empty string when either the key or the value is absent, never null.
            if (key == null || key.GetValue("EnvironmentId") == null)
                return string.Empty;

            return key.GetValue("EnvironmentId").ToString();
        }

        /// <summary>
        /// Truncates with an ellipsis so the result is exactly length characters. Example: a
        /// 15-character string with length 10 keeps its first 7 characters plus "...". Strings at
        /// or under the limit are returned unchanged.
        /// </summary>
        public static string ApplyCharacterLimit(string stringToLimit, int length)
        {
            // Check if the string is longer than the specified length
            if (stringToLimit.Length > length)
            {
                // Cut the string to fit within the limit, keeping space for "..."
                stringToLimit = stringToLimit.Substring(0, length - 3) + "...";
            }

            return stringToLimit;
        }

        public static string Serialize<T>(T value)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Without rewinding, ReadToEnd would start at the end of the written data and
                // return nothing.
                stream.Position = 0; // Reset position before reading from the stream
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Null or empty input returns null. Parse failures are logged and then rethrown, unlike
        /// ReadFromJsonFile, which swallows them.
        /// </summary>
        public static T Deserialize<T>(string json) where T : class
        {
            try
            {
                if (!string.IsNullOrEmpty(json))
                {
                    var serializer = new DataContractJsonSerializer(typeof(T));
                    // The text is encoded as UTF-16, which the JSON reader accepts alongside
                    // UTF-8.
                    using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                    {
                        return (T)serializer.ReadObject(stream);
                    }
                }

                return default;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException("Utilities", "Deserialize", ex);
                throw;
            }
        }

        /// <summary>
        /// Polls the condition up to attempts times, sleeping 250 ms after each miss, so the
        /// default of 20 waits about 5 seconds at most. It blocks the calling thread throughout. An
        /// attempts value of 0 or less returns false without evaluating the condition.
        /// </summary>
        public static bool WaitForExpression(Func<bool> value, int attempts = 20)
        {
            for (int i = 0; i < attempts; i++)
            {
                if (value())
                {
                    return true;
                }
                System.Threading.Thread.Sleep(250);
            }
            return false;
        }

        public static void SetCursor(Form form, Cursor cursorValue)
        {
            // Assigns the cursor only when it differs from the current one.
            if (form.Cursor != cursorValue)
            {
                form.Cursor = cursorValue;
            }
        }

        public static Task ForEachAsync<T>(IEnumerable<T> source, int degreeOfParallelism, Func<T, Task> body)
        {
            try
            {
                // GetPartitions returns degreeOfParallelism enumerators that share the source.
                // Each enumerator is consumed sequentially, so at most that many bodies are in
                // flight at once.
                var partitions = Partitioner.Create(source).GetPartitions(degreeOfParallelism);

                // Select is lazy; Task.WhenAll enumerates it and starts every partition loop.
                var tasks = partitions.Select(async partition =>
                {
                    using (partition)
                    {
                        while (partition.MoveNext())
                        {
                            await body(partition.Current);
                        }
                    }
                });

                // Exceptions thrown by body surface through the returned task. The catch below
                // sees only exceptions raised while setting up the partitions.
                return Task.WhenAll(tasks);
            }
            catch (Exception ex)
            {
                ExceptionHandlerService.HandleException(
                    ex,
                    component: "Utilities",
                    method: nameof(ForEachAsync),
                    logAppInsights: true
                );
                throw;
            }
        }

        public static Dictionary<Control, bool> DisableActiveFormControls(Form form)
        {
            Dictionary<Control, bool> controlStates = new Dictionary<Control, bool>();
            // Only the form's direct children are visited; nested controls are not changed
            // individually.
            foreach (Control control in form.Controls)
            {
                if (control.Enabled)
                {
                    // Only controls that were enabled are recorded, so RestoreControls re-enables
                    // exactly the controls this method disabled.
                    controlStates[control] = control.Enabled;
                    control.Enabled = false;
                }
            }

            return controlStates;
        }

        /// <summary>
        /// Takes the dictionary from DisableActiveFormControls and sets each control back to its
        /// recorded state.
        /// </summary>
        public static void RestoreControls(Dictionary<Control, bool> controlStates)
        {
            foreach (var state in controlStates)
            {
                state.Key.Enabled = state.Value;
            }
        }

        /// <summary>
        /// Where the release manifest is published: an http(s) URL, or a file:// URL of a folder holding manifest.json.
        /// </summary>
        public static string ManifestBaseUrl { get; set; } = "https://project-latest.updates.example";

        public static async Task<string> DownloadManifest()
        {
            var baseUrl = ManifestBaseUrl; 
            var manifestFileName = "manifest.json";
            // A file URI is read directly from disk: manifest.json is read from the folder the URI
            // points to.
            if (new Uri(baseUrl).IsFile)
                return File.ReadAllText(Path.Combine(new Uri(baseUrl).LocalPath, manifestFileName));

            // A new client is created and disposed on each call. The no-cache header asks
            // intermediaries not to serve a stale manifest.
            using var client = new HttpClient
            {
                BaseAddress = new Uri(baseUrl),
                DefaultRequestHeaders = { { "Cache-Control", "no-cache" } }
            };
            // The relative name is resolved against BaseAddress. A base with a path must end in a
            // slash, or manifest.json replaces the last path segment instead of being appended to
            // it.
            return await client.GetStringAsync(manifestFileName);
        }

        /// <summary>
        /// Returns a fixed ring label. GetBuildInfo pairs it with the add-in version, or "N/A" when
        /// the add-in or its version is unavailable.
        /// </summary>
        public static string GetRing()
        {
            return "DEV - CANARY ";
        }

        public static (string Ring, string Version) GetBuildInfo()
        {
            var ring = GetRing();
            var version = Globals.VeltebexAddIn != null && Globals.VeltebexAddIn.MyVersion != null
                    ? Globals.VeltebexAddIn.MyVersion
                    : "N/A";

            return (ring, version);
        }

        public static DialogResult ResourceMessageBoxHandler(string resourceName, MessageBoxButtons buttonType = MessageBoxButtons.OK)
        {
            var (title, message, icon) = GetResourceMessageBoxConfig(resourceName);

            return MessageBox.Show(message, title, buttonType, icon);
        }

        /// <summary>
        /// The named resource holds JSON with title, message and icon fields, matched
        /// case-insensitively. Example: {"title":"Sync","message":"Done","icon":"Information"}
        /// yields ("Sync", "Done", Information). A missing resource yields empty strings and no
        /// icon.
        /// </summary>
        public static (string Title, string Message, MessageBoxIcon Icon) GetResourceMessageBoxConfig(string resourceName)
        {
            string title = string.Empty;
            string message = string.Empty;
            MessageBoxIcon icon = MessageBoxIcon.None;

            string resourceValue = Veltebex.Properties.Resources.ResourceManager.GetString(resourceName);
            if (resourceValue != null)
            {
                var options = new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                // Malformed JSON in the resource makes JsonSerializer throw a JsonException, which
                // this method does not catch.
                MessageBoxResourceConfig resourceModel = JsonSerializer.Deserialize<MessageBoxResourceConfig>(resourceValue, options);
                message = resourceModel.Message ?? string.Empty;
                title = resourceModel.Title ?? string.Empty;
                // An icon name that is missing or not recognised falls back to
                // MessageBoxIcon.None.
                icon = Enum.TryParse<MessageBoxIcon>(resourceModel.Icon, out var parsedIcon) ? parsedIcon : MessageBoxIcon.None;
            }

            return (title, message, icon);
        }

        public static void CleanUpServerSideUnlink()
        {
            // Resets the active project's controller to an unlinked state. Once IsConnected is
            // false, the connection-aware getters return their defaults.
            var projectController = Globals.VeltebexAddIn.GetProjectController(Globals.VeltebexAddIn.Application.ActiveProject);

            projectController.IsBusy = false;
            projectController.ConnectedProjectId = null;
            projectController.ConnectedProjectName = null;
            projectController.ConnectedConnectionId = null;
            projectController.ConnectedProjectDescription = null;
            projectController.ConnectedProjectLastSyncDate = null;
            projectController.ConnectedEnvironmentSolutionVersion = null;
            projectController.IsConnected = false;
            projectController.OrgService = null;
            projectController.ServiceClient= null;

            // The project is saved after the reset so the cleared link state is written to the
            // file.
            Globals.VeltebexAddIn.Application.FileSave();
        }


        /// <summary>
        /// Parses a string into a boolean value.
        /// Recognizes common negative indicators ("no", "false", "0") as false and considers any other nonempty string to be true.
        /// </summary>
        public static bool ToBool(string s)
        {
            // Null, empty and whitespace-only strings count as false.
            if (string.IsNullOrWhiteSpace(s))
                return false;

            // Trim any extra whitespace.
            s = s.Trim();

            // Compare using a case-insensitive ordinal comparison.
            return !(s.Equals("No", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("False", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("0", StringComparison.OrdinalIgnoreCase));
        }
    }


}
