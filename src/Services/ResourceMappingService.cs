/*
 * Builds and maintains the list of mappings between the active Microsoft Project's local resources
 * and Dataverse bookable resources, stored as a remote configuration entry under the key
 * "resourceMapping". LoadRemoteResourceMappings fetches that entry or builds a fresh one from the
 * project's resources, adds any local resources the entry lacks, then fills in remote details. It
 * matches either by email and fuzzy matching, or by the bookable resource id already stamped into
 * each local resource's Text30. Add, update and remove work in place on the config's list and
 * identify mappings by RemoteResourceGuid. Every public method logs exceptions to
 * ApplicationInsights and rethrows them.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// Holds only the injected Dataverse service; each call reads the active project from Globals
    /// when it runs, so results follow whichever project is active at that moment.
    /// </summary>
    public class ResourceMappingService : IResourceMappingService
    {
        public IDataverseService Service { get; private set; }

        public ResourceMappingService(IDataverseService dataverseService)
        {
            Service = dataverseService;
        }

        /// <summary>
        /// This method loads all the mapping's JSON configuration and matches it
        /// against the available bookable resources
        /// </summary>
        /// <param name="fuzzyMatch">True if you want to attempt to match to any user from Bookable Resource list, false otherwise</param>
        /// <returns>A tuple containing the JSON object and its GUID from dataverse</returns>
        public async Task<Tuple<Config, Guid>> LoadRemoteResourceMappings(bool fuzzyMatch = false)
        {
            try
            {
                // The second tuple item is the config record's id as a string; it is only parsed
                // when a config came back.
                Tuple<Config, string> result = await Service.GetConfig<Config>("resourceMapping");

                Guid configGuid = Guid.Empty;
                Config config;

                // With no stored config, every local resource gets an unmatched mapping and the
                // returned id stays Guid.Empty.
                if (result == null || result.Item1 == null)
                {
                    config = GenerateEmptyConfig();
                }
                else
                {
                    // A stored config may lack resources that now exist in the project; those are
                    // appended as mappings with no remote side before matching runs.
                    EnsureLocalResourcesInConfig(result.Item1, Globals.VeltebexAddIn.Application.ActiveProject.Resources);

                    config = result.Item1;
                    // new Guid throws if the stored id string is not a valid GUID, and that
                    // exception surfaces through the catch below.
                    configGuid = new Guid(result.Item2);
                }

                EntityCollection BookableResources = await Service.GetBookableResources();

                // Fuzzy matching keeps every mapping and tries to match the unmatched ones by
                // email. The default path instead drops any mapping that cannot be tied to a
                // bookable resource through the local resource's Text30.
                if (fuzzyMatch)
                {
                    MatchResources(config, BookableResources);
                }
                else
                {
                    FilterMatchingResources(config, BookableResources, Globals.VeltebexAddIn.Application.ActiveProject.Resources);
                }

                return Tuple.Create(config, configGuid);
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException("ResourceMappingSerice", "LoadRemoteResourceMappings", e);
                throw;
            }
        }

        /// <summary>
        /// Persists the whole config under the given id, then records a telemetry event tagged with
        /// the linked-project properties plus the config id.
        /// </summary>
        public async Task SaveRemoteResourceMappings(Config Config, Guid ConfigId)
        {
            try
            {
                await Service.SaveConfig<Config>(ConfigId, "resourceMapping", Config);
                ProjectController Controller = Globals.VeltebexAddIn.GetProjectController(Globals.VeltebexAddIn.Application.ActiveProject);
                var dict = Utilities.GetLinkedProjectDictionary();
                dict.Add("Config Id", ConfigId.ToString());
                ApplicationInsights.TrackEvent("Mapping Save", dict, null);
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException("ResourceMappingService", "SaveRemoteResourceMappings", e);
                throw;
            }
        }

        /// <summary>
        /// This method attempts to add or replace a Resource Mapping in the list of resource mappings found in the Configuration object
        /// </summary>
        /// <param name="Config">The configuration object that will carry the mappings (JSON Structure)</param>
        /// <param name="Resource">The Resource mapping, holding the local and the remote resource.</param>
        /// <returns>The Config object with updated resource mappings</returns>
        public Config AddResource(Config Config, ResourceMapping Resource)
        {
            try
            {
                // Identity is the remote GUID. A mapping whose RemoteResourceGuid is null never
                // equals an existing one, so unmatched mappings are always appended. A matched one
                // replaces the first entry with the same remote GUID: adding a mapping with remote
                // GUID X when entry 3 already holds X overwrites entry 3 in place.
                if (!Config.ResourceMappings.Any(item => item.RemoteResourceGuid != null && item.RemoteResourceGuid.Equals(Resource?.RemoteResourceGuid)))
                {
                    Config.ResourceMappings.Add(Resource);
                }
                else
                {
                    // Uses the same predicate as the Any check, so the index is always found here
                    // and is never -1.
                    int itemToReplaceIndex = Config.ResourceMappings.FindIndex(item => item.RemoteResourceGuid != null && item.RemoteResourceGuid.Equals(Resource?.RemoteResourceGuid));

                    Config.ResourceMappings[itemToReplaceIndex] = Resource;
                }

                return Config;
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException("ResourceMappingService", "AddResource", e);
                throw;
            }
        }

        /// <summary>
        /// This method attempts to update a Resource Mapping in the list of resource mappings found in the Configuration object
        /// </summary>
        /// <param name="Config">The configuration object that will carry the mappings (JSON Structure)</param>
        /// <param name="Resource">The Resource mapping, holding the local and the remote resource.</param>
        public void UpdateResource(Config Config, ResourceMapping Resource)
        {
            try
            {
                // Nothing is added when no entry shares the remote GUID, so a mapping that still
                // lacks a RemoteResourceGuid cannot be updated through this method.
                if (Config.ResourceMappings.Any(item => item.RemoteResourceGuid != null && item.RemoteResourceGuid.Equals(Resource?.RemoteResourceGuid)))
                {
                    int itemToReplaceIndex = Config.ResourceMappings.FindIndex(item => item.RemoteResourceGuid != null && item.RemoteResourceGuid.Equals(Resource?.RemoteResourceGuid));

                    Config.ResourceMappings[itemToReplaceIndex] = Resource;
                }
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException("ResourceMappingService", "UpdateResource", e);
                throw;
            }
        }

        /// <summary>
        /// This method attempts to remove a Resource Mapping from the list of resource mappings found in the Configuration object
        /// </summary>
        /// <param name="Config">The configuration object that will carry the mappings (JSON Structure)</param>
        /// <param name="Resource">The Resource mapping, holding the local and the remote resource.</param>
        public void RemoveResource(Config Config, ResourceMapping Resource)
        {
            try
            {
                if (Config.ResourceMappings.Any(item => item.RemoteResourceGuid != null && item.RemoteResourceGuid.Equals(Resource?.RemoteResourceGuid)))
                {
                    // The existence check uses the remote GUID, but List.Remove compares with the
                    // mapping type's own equality, so the list only changes if that equality finds
                    // this mapping.
                    Config.ResourceMappings.Remove(Resource);
                }
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException("ResourceMappingService", "RemoveResource", e);
                throw;
            }
        }

        /// <summary>
        /// This method attempts to match the user email to all of the available users - match cannot be null
        /// </summary>
        /// <param name="Config">Current configuration object in memory</param>
        /// <param name="BookableResources">List of all the bookable resources</param>
        public void MatchResources(Config Config, EntityCollection BookableResources)
        {
            try
            {
                // Keyed by each bookable resource's Id string for Utilities.FuzzyMatch; Add throws
                // on a repeated Id, which aborts the whole matching pass.
                Dictionary<string, Entity> bookableResourceDict = new Dictionary<string, Entity>();
                foreach (Entity entity in BookableResources.Entities)
                {
                    string key = entity.Id.ToString();
                    bookableResourceDict.Add(key, entity);
                }

                foreach (ResourceMapping mapping in Config.ResourceMappings)
                {
                    // Only mappings without a remote side are matched; mappings already matched
                    // keep their stored remote GUID.
                    if (mapping.RemoteResourceGuid == null)
                    {
                        // The exact match compares the local email with the linked user's internal
                        // email, which arrives as an aliased column; the comparison is
                        // case-sensitive string equality.
                        Entity BookableResource = BookableResources.Entities.FirstOrDefault(item => (string)item.GetAttributeValue<AliasedValue>("User.internalemailaddress")?.Value == mapping?.LocalResourceEmail);

                        if (BookableResource != null)
                        {
                            mapping.RemoteResourceGuid = BookableResource.Id.ToString();
                            mapping.RemoteResourceName = BookableResource.GetAttributeValue<string>("sensei_name");
                            mapping.RemoteResourceEmail = (string)BookableResource.GetAttributeValue<AliasedValue>("User.internalemailaddress")?.Value;
                            mapping.Type = new Tuple<Utils.MatchType, Utils.MatchField>(MatchType.Match, MatchField.None);
                            mapping.RemoteResourceEntity = BookableResource;
                        }
                        else
                        {

                            // Fallback when no email is equal; a null result or an empty id leaves
                            // the mapping without remote details and marks it NoMatch.
                            Tuple<string, Entity> ownerId = Utilities.FuzzyMatch(mapping, bookableResourceDict);

                            if (ownerId != null && ownerId.Item1 != string.Empty)
                            {
                                mapping.RemoteResourceGuid = ownerId.Item1;
                                mapping.RemoteResourceName = ownerId.Item2.GetAttributeValue<string>("sensei_name");
                                mapping.RemoteResourceEmail = (string)ownerId.Item2.GetAttributeValue<AliasedValue>("User.internalemailaddress")?.Value;
                                mapping.RemoteResourceEntity = ownerId.Item2;
                            }
                            else
                            {
                                mapping.Type = new Tuple<Utils.MatchType, Utils.MatchField>(MatchType.NoMatch, MatchField.None);
                            }
                        }
                    }
                    else
                    {
                        // Previously matched mappings are re-linked to the current entity by a
                        // case-insensitive id comparison. If that bookable resource is no longer
                        // in the list, RemoteResourceEntity becomes null while the stored GUID
                        // stays.
                        mapping.Type = new Tuple<MatchType, MatchField>(MatchType.PreviousMatch, MatchField.None);
                        mapping.RemoteResourceEntity = BookableResources.Entities.FirstOrDefault(item => item.Id.ToString().Equals(mapping.RemoteResourceGuid, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException("ResourceMappingService", "MatchResources", e);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the mapping list, keeping only mappings whose local resource is still in the
        /// project and whose Text30 holds the upper-cased id of a listed bookable resource, as
        /// ResourceService writes it. All other mappings are dropped from the config.
        /// </summary>
        public void FilterMatchingResources(Config Config, EntityCollection BookableResources, Microsoft.Office.Interop.MSProject.Resources localResources)
        {
            try
            {
                List<ResourceMapping> mappingList = new List<ResourceMapping>();
                Dictionary<string, Microsoft.Office.Interop.MSProject.Resource> localResourcesById = new Dictionary<string, Microsoft.Office.Interop.MSProject.Resource>();
                foreach (Microsoft.Office.Interop.MSProject.Resource localResource in localResources)
                {
                    if (localResource != null)
                    {
                        // Indexed by the project resource's Guid string; if two resources share
                        // one, the later resource wins.
                        localResourcesById[localResource.Guid] = localResource;
                    }
                }

                foreach (ResourceMapping mapping in Config.ResourceMappings)
                {
                    if (localResourcesById.TryGetValue(mapping.LocalResourceGuid, out Microsoft.Office.Interop.MSProject.Resource localResource)) {
                        // GetAttributeValue yields Guid.Empty when the id column is absent, and
                        // the upper-cased form must equal Text30 exactly.
                        Entity BookableResource = BookableResources.Entities.FirstOrDefault(item => item.GetAttributeValue<Guid>("sensei_bookableresourceid").ToString().ToUpper() == localResource.Text30);

                        if (BookableResource != null)
                        {
                            // An existing RemoteResourceGuid is kept even if it differs from the
                            // entity found through Text30; only the match type is refreshed.
                            if (mapping.RemoteResourceGuid == null)
                            {
                                mapping.RemoteResourceGuid = BookableResource.Id.ToString();
                                mapping.RemoteResourceName = BookableResource.GetAttributeValue<string>("sensei_name");
                                mapping.RemoteResourceEmail = (string)BookableResource.GetAttributeValue<AliasedValue>("User.internalemailaddress")?.Value;
                                mapping.RemoteResourceEntity = BookableResource;
                                mapping.Type = new Tuple<Utils.MatchType, Utils.MatchField>(MatchType.Match, MatchField.None);
                            }
                            else
                            {
                                mapping.Type = new Tuple<Utils.MatchType, Utils.MatchField>(MatchType.PreviousMatch, MatchField.None);

                            }
                        mappingList.Add(mapping);
                        }
                    }
                }
                // Replaces the list rather than editing it, so any reference to the old list held
                // elsewhere no longer reflects the config.
                Config.ResourceMappings = mappingList;
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException("ResourceMappingService", "FilterMatchingResources", e);
                throw;
            }
        }


        /// <summary>
        /// This method checks that all available local resources are saved
        /// inside the configuration in memory.
        /// </summary>
        /// <param name="config">Configuration object in memory</param>
        /// <param name="localResources">List of available local resources</param>
        public void EnsureLocalResourcesInConfig(Config config, Microsoft.Office.Interop.MSProject.Resources localResources)
        {
            try
            {
                // Set of local GUIDs already mapped, so each project resource is added at most
                // once even if the collection repeats it.
                var existingGuids = new HashSet<string>(
                    config.ResourceMappings
                        .Where(m => m.LocalResourceGuid != null)
                        .Select(m => m.LocalResourceGuid)
                );

                foreach (Microsoft.Office.Interop.MSProject.Resource resource in localResources)
                {
                    if (resource != null && !existingGuids.Contains(resource.Guid))
                    {
                        // The new mapping has no RemoteResourceGuid, so AddResource always appends
                        // it and never replaces an existing entry.
                        AddResource(config, new ResourceMapping
                        {
                            LocalResourceGuid = resource.Guid,
                            LocalResourceName = resource.Name,
                            LocalResourceEmail = resource.EMailAddress
                        });
                        existingGuids.Add(resource.Guid);
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException("ResourceMappingService", "EnsureLocalResourcesInConfig", e);
                throw;
            }
        }


        /// <summary>
        /// Builds a config with one unmatched mapping for each non-null resource of the active
        /// project; the mappings carry no remote details until a matching pass runs.
        /// </summary>
        private Config GenerateEmptyConfig()
        {
            Config config = new Config();
            List<ResourceMapping> MappedResources = new List<ResourceMapping>();

            foreach (Microsoft.Office.Interop.MSProject.Resource resource in Globals.VeltebexAddIn.Application.ActiveProject.Resources)
            {
                if (resource != null)
                {
                    ResourceMapping Map = new ResourceMapping()
                    {
                        LocalResourceGuid = resource.Guid,
                        LocalResourceEmail = resource.EMailAddress,
                        LocalResourceName = resource.Name
                    };
                    MappedResources.Add(Map);
                }
            }

            config.ResourceMappings = MappedResources;

            return config;
        }
    }
}
