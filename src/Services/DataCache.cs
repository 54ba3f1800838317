/*
 * Holds per-plan add-in state, keeping one DataCache for each Project ID and creating it on first
 * access through Instance. Connection and project identifiers are not kept in fields. They are
 * read and written as named document properties on the cached Project through Utilities, while
 * publish metrics, the resource service and the version string live in memory. A single static
 * lock guards the instance table and every property, so all instances serialize against each
 * other. The document-property accessors all pass Instance.Project to Utilities, so they depend on
 * Project having been assigned for the active plan.
 */
using System.Collections.Generic;
using System.Net.Http.Formatting;
using Microsoft.Office.Interop.MSProject;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Utils;
using Microsoft.Xrm.Sdk;

namespace Veltebex.AddIn.Services
{
    internal class DataCache
    {
        /// <summary>
        /// Private so new instances come only from Instance, one per active project ID.
        /// </summary>
        private DataCache()
        {
            // Every new instance starts with the same fixed version string; the setter can replace
            // it per project.
            _veltebexVersion = "2023.10.12.2";
        }

        public string VeltebexVersion
        {
            get
            { 
                lock (padlock)
                {
                    return _veltebexVersion;

                }
            }
            set
            {
                lock (padlock)
                {
                    _veltebexVersion = value;
                }
            }
        }
        /// <summary>
        /// Resolves the cache for whichever plan is active at the moment of the call, so two reads
        /// can return different objects if the user switches plans in between. Example: if active
        /// plan ID 3 has no entry, a new DataCache is created and stored under 3, and later reads
        /// while plan 3 is active return that same object.
        /// </summary>
        public static DataCache Instance
        {
            get
            {
                lock (padlock)
                {
                    // The active ID is read again for each lookup, and all three reads happen
                    // inside the lock.
                    if (!instanceCache.ContainsKey(ActiveProjectId()))
                    {       
                        instanceCache.Add(ActiveProjectId(), new DataCache());
                    }

                    
                    return instanceCache[ActiveProjectId()];
                    

                }
            }
        }

        /// <summary>
        /// The ID the Project application gives the active plan, used as the key for instanceCache.
        /// </summary>
        public static int ActiveProjectId()
        {
            return Globals.VeltebexAddIn.Application.ActiveProject.ID;
        }

        public  Dictionary<string, double> PublishMetrics
        {
            get
            {
                lock (padlock)
                {
                    // Lazily creates an empty dictionary so callers never receive null, even after
                    // the setter assigned null.
                    if(_publishMetrics == null)
                    {
                        _publishMetrics = new Dictionary<string, double>();

                    }
                    return _publishMetrics;
                }
            }
            set
            {
                lock (padlock)
                {
                    _publishMetrics = value;
                }
            }
        }
        public ResourceService ResourceService
        {
            get {
                lock (padlock)
                {
                    // Created once per DataCache, so each plan gets its own ResourceService.
                    if (resourceService == null)
                    {
                        resourceService = new ResourceService();
                    }
                }
                return resourceService;
            }
            }
        public Project Project
        {
            // Goes through Instance rather than this object, so it reads and writes the field of
            // the cache for the currently active plan.
            get { return Instance.project; }
            set { Instance.project = value; }
        }

        public string ConnectedConnectionId
        {
            // Each Connected* and ProjectId accessor stores its value as a document property of
            // that name on the active cache's Project, so the value lives with the plan rather
            // than in this object.
            get { lock (padlock) { return Utilities.ReadDocumentProperty("ConnectedConnectionId", Instance.Project); } }
            set { lock (padlock) { Utilities.SetDocumentProperty("ConnectedConnectionId", Instance.Project, value); } }
        }
        public string ConnectedProjectId
        {
            get { lock (padlock) { return Utilities.ReadDocumentProperty("ConnectedProjectId", Instance.Project); } }
            set { lock (padlock) { Utilities.SetDocumentProperty("ConnectedProjectId", Instance.Project, value); } }
        }
        public string ConnectedProjectName
        {
            get { lock (padlock) { return Utilities.ReadDocumentProperty("ConnectedProjectName", Instance.Project);} }
            set { lock (padlock) { Utilities.SetDocumentProperty("ConnectedProjectName", Instance.Project, value); }}
        }
        public string ConnectedProjectDescription
        {
            get
            {
                lock (padlock)
                {
                    return Utilities.ReadDocumentProperty("ConnectedProjectDescription", Instance.Project);
                }
            }
            set { lock (padlock) { Utilities.SetDocumentProperty("ConnectedProjectDescription", Instance.Project, value); } }
        }

        public string ConnectedProjectLastSyncDate
        {
            get
            {
                lock (padlock)
                {
                    return Utilities.ReadDocumentProperty("ConnectedProjectLastSyncDate", Instance.Project);
                }
            }
            set { lock (padlock) { Utilities.SetDocumentProperty("ConnectedProjectLastSyncDate", Instance.Project, value); } }
        }
        public string ConnectedEnvironmentSolutionVersion
        {
            get { lock (padlock) { return Utilities.ReadDocumentProperty("ConnectedEnvironmentSolutionVersion", Instance.Project); } }
            set { lock (padlock) { Utilities.SetDocumentProperty("ConnectedEnvironmentSolutionVersion", Instance.Project, value); } }
        }
        public string ConnectedEnvironmentName
        {
            get { lock (padlock) { return Utilities.ReadDocumentProperty("ConnectedEnvironmentName", Instance.Project); } }
            set { lock (padlock) { Utilities.SetDocumentProperty("ConnectedEnvironmentName", Instance.Project, value); } }
        }
        public string ProjectId
        {
            get { lock (padlock) { return Utilities.ReadDocumentProperty("ProjectId", Instance.Project); } }
            set { lock (padlock) { Utilities.SetDocumentProperty("ProjectId", Instance.Project, value); } }
        }
     

        /// <summary>
        /// Static, so one lock is shared by the instance table and by the properties of every
        /// DataCache.
        /// </summary>
        private static readonly object padlock = new object();
        private Project project;
        private ResourceService resourceService;
        /// <summary>
        /// Maps active project ID to its cache; nothing in this class removes entries.
        /// </summary>
        private static readonly Dictionary<int, DataCache> instanceCache = new Dictionary<int, DataCache>();

        /// <summary>
        /// Created on demand by the PublishMetrics getter.
        /// </summary>
        private Dictionary<string, double> _publishMetrics;
        private string _veltebexVersion;


    }
}
