/*
 * Loads bookable resources from two sources and turns each into a ListViewItem for display:
 * Dataverse records fetched through the mapping service's connection, and work resources of a
 * Project plan. Each record is first converted into a BookableResource or BookableResourceLocal
 * model, then wrapped in an item whose Tag holds that model and whose image index comes from the
 * UI service. Both public methods return the items together with a dictionary keyed by id, so
 * callers can find the source entity or local model behind a selected item. The list view is
 * passed in only so the UI service can pick icons against it.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// Concrete implementation of IDataAccessService that handles Dataverse operations
    /// </summary>
    public class DataAccessService : IDataAccessService
    {
        /// <summary>
        /// Supplies the Dataverse connection, through its Service member, that
        /// GetGlobalResourcesAsync queries.
        /// </summary>
        private readonly IResourceMappingService _service;
        /// <summary>
        /// Chooses icons and applies enabled or disabled styling, so visual decisions stay out of
        /// this class.
        /// </summary>
        private readonly IUIService _uiService;

        public DataAccessService(IResourceMappingService service, IUIService uiService)
        {
            // Both dependencies are required; a null one fails at construction rather than on
            // first use.
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _uiService = uiService ?? throw new ArgumentNullException(nameof(uiService));
        }

        /// <summary>
        /// Creates a BookableResource object from an Entity
        /// </summary>
        private BookableResource CreateGlobalResource(Entity entity)
        {
            // Maps Dataverse columns onto the model: the option set number is cast straight to the
            // resource type enum, and the role is the primary role reference's name, or null when
            // unset. The resource counts as active only when statecode is 0. The resource type and
            // statecode columns must be present in the entity, since their Value is read without a
            // null check.
            return new BookableResource(
                entity.GetAttributeValue<Guid>("sensei_bookableresourceid").ToString(),
                entity.GetAttributeValue<string>("sensei_name"),
                (BookableResource.BookableResourceTypes)entity.GetAttributeValue<OptionSetValue>("sensei_resourcetype").Value,
                entity.GetAttributeValue<EntityReference>("sensei_primaryrole")?.Name,
                entity.GetAttributeValue<OptionSetValue>("statecode").Value == 0
            );
        }

        /// <summary>
        /// Creates a BookableResourceLocal from a project Resource
        /// </summary>
        private BookableResourceLocal CreateLocalResource(Resource resource)
        {
            // Create BookableResourceLocal directly from the Resource object
            return new BookableResourceLocal(
                resource.UniqueID.ToString(),
                resource.Name,
                resource.EnterpriseGeneric ? BookableResource.BookableResourceTypes.Generic : BookableResource.BookableResourceTypes.Named,
                resource.Text1 == string.Empty || resource.Text1 == null ? "None Applicable" : resource.Text1,
                 (resource.Text30 == string.Empty || resource.Text30 == null) ? !resource.EnterpriseInactive : true,
                resource.Text30,
                resource.Text29
            );
        }

        /// <summary>
        /// Creates a ListViewItem from a BookableResource
        /// </summary>
        private ListViewItem CreateListViewItem(BookableResource resource, ListView list)
        {
            // Text shows the name, the single subitem shows the role in the second column, and Tag
            // keeps the model so selection handlers can recover it.
            return new ListViewItem
            {
                ImageIndex = _uiService.CalculateGlobalIcon(list, resource.State, resource.Type),
                Text = resource.BookableResourceName,
                SubItems = { resource.Role },
                Tag = resource
            };
        }

        /// <summary>
        /// Applies visual formatting to a ListViewItem based on resource state
        /// </summary>
        private void ApplyResourceFormatting(ListViewItem listItem, BookableResource resource)
        {
            // Only disabled resources get styling; enabled ones keep the default look, and a null
            // resource is left untouched.
            if (resource != null && !resource.Enabled)
            {
                _uiService.SetEnabledDisabledFormatting(listItem, resource.Enabled);
            }
        }

        /// <summary>
        /// Retrieves global bookable resources and formats them for display
        /// </summary>
        public async Task<(List<ListViewItem> items, Dictionary<string, Entity> resourceMap)> GetGlobalResourcesAsync(ListView list)
        {
            // Fetches all bookable resource records in one call; the order of the returned
            // entities becomes the order of the items.
            var results = await _service.Service.GetBookableResources();
            var items = new List<ListViewItem>();
            var resourceMap = new Dictionary<string, Entity>();

            foreach (var result in results.Entities)
            {
                var resource = CreateGlobalResource(result);
                var listItem = CreateListViewItem(resource, list);

                // Formatting runs after the item is built because it styles the finished item.
                ApplyResourceFormatting(listItem, resource);

                items.Add(listItem);
                // Keyed by the entity's record Id as a string; Dictionary.Add throws if the query
                // returned the same Id twice.
                resourceMap.Add(result.Id.ToString(), result);
            }

            return (items, resourceMap);
        }


        /// <summary>
        /// Retrieves local project resources and formats them for display
        /// </summary>
        public (List<ListViewItem> items, Dictionary<string, BookableResourceLocal> localResources) GetLocalResources(ListView list, Project ActiveProject)
        {

            var localResources = new Dictionary<string, BookableResourceLocal>();
            var items = new List<ListViewItem>();

            // Walks every resource of the plan passed in, which need not be the application's
            // active one.
            foreach (Resource r in ActiveProject.Resources)
            {

                // Skips null entries and keeps only work resources, so material and cost resources
                // never appear in the list.
                if (r != null && r.Type == PjResourceTypes.pjResourceTypeWork)
                {
                    ListViewItem listItem = new ListViewItem();

                    BookableResourceLocal local = CreateLocalResource(r);
                    // Marks every listed local resource as enabled after construction.
                    local.Enabled = true;

                    listItem.Text = local.BookableResourceName;
                    listItem.SubItems.Add(local.Role);
                    listItem.Tag = local;

                    // The icon depends on the model and on whether the resource has any actual
                    // work recorded, meaning ActualWork above 0.
                    listItem.ImageIndex = _uiService.CalculateLocalIcon(list, local, r.ActualWork > 0);

                    items.Add(listItem);
                    // Keyed by the Project UniqueID string; Add throws on a repeated key.
                    localResources.Add(local.UniqueId, local);
                }
            }

            return (items, localResources);
        }
    }
}
