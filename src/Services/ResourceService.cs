/*
 * Creates and refreshes Microsoft Project resources from Dataverse bookable resource records, and
 * copies their cost rates into each resource's cost rate table A. The constructor renames four
 * resource custom fields and caches the organization URL used to build record hyperlinks. The
 * UpdateResourceBy methods pick a project resource by remote id, unique id or GUID. They copy the
 * bookable resource's fields onto it or create a new one, and can set the standard rate from the
 * cost or sell column. Text30 holds the upper-cased bookable resource id and is the key that links
 * resources to records and to their cost rates.
 */
using System;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using Microsoft.Xrm.Sdk;
using System.Collections.Generic;
using System.Text.Json;
using Veltebex.AddIn.Models;
using System.Linq;
using Task = Microsoft.Office.Interop.MSProject.Task;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Veltebex.AddIn.Services
{
    public class ResourceService
    {
        /// <summary>
        /// Name of the resource cost rate table that SynchroniseCostRates rewrites.
        /// </summary>
        private const string CostRateTable_A = "A";

        /// <summary>
        /// Organization URL read once at construction and used as the base of every record
        /// hyperlink.
        /// </summary>
        private string UriString { get; }

        public ResourceService()
        {
            // Renaming runs before the controller lookup; CreateCustomFields logs and swallows its
            // own failures, so construction continues either way.
            CreateCustomFields();
            ProjectController controller = Globals.VeltebexAddIn.GetProjectController(Globals.VeltebexAddIn.Application.ActiveProject);
            UriString = controller.DataverseService.GetOrganizationURL();
        }

        /// <summary>
        /// Create Resource Custom Fields
        /// </summary>
        private void CreateCustomFields()
        {
            try
            {
                // Role and resource type go into Text1 and Text2, and cost and sell rates into
                // Cost1 and Cost2, matching what UpdateResourceValues writes.
                Globals.VeltebexAddIn.Application.CustomFieldRename(PjCustomField.pjCustomResourceText1, "Veltebex Role");
                Globals.VeltebexAddIn.Application.CustomFieldRename(PjCustomField.pjCustomResourceText2, "Veltebex Resource Type");

                Globals.VeltebexAddIn.Application.CustomFieldRename(PjCustomField.pjCustomResourceCost1, "Veltebex Cost Rate");
                Globals.VeltebexAddIn.Application.CustomFieldRename(PjCustomField.pjCustomResourceCost2, "Veltebex Sell Rate");
            }
            catch (Exception ex)
            {
                // Not rethrown, so a failed rename leaves the fields with their default names.
                ApplicationInsights.TrackException("ResourceService", "CreateCustomFields", ex);
            }
        }

        /// <summary>
        /// Creates an internal MSProject.Resource from a bookable resource
        /// </summary>
        /// <param name="resourceEntity">The bookable resource</param>
        /// <returns>The MSProject Resource</returns>
        private MSProject.Resource CreateResource(Entity resourceEntity)
        {
            // The length limit is applied before the name reaches Resources.Add. The limited
            // entity then goes on to UpdateResourceValues, which sets the name again from it.
            resourceEntity = BookableResource.ApplyBookableResourceNameLimit(resourceEntity);

            MSProject.Resource resource = Globals.VeltebexAddIn.Application.ActiveProject.Resources.Add(resourceEntity["sensei_name"].ToString());
            UpdateResourceValues(resourceEntity, resource);

            return resource;
        }

        /// <summary>
        /// Syncs a local resource by bookable resource id
        /// </summary>
        /// <param name="bookableResource">The bookable resource</param>
        /// <param name="resources">List of Project's Resources</param>
        /// <param name="rateType">The rate type</param>
        /// <returns>The MSProject Resource</returns>
        public MSProject.Resource UpdateResourceByRemoteId(Entity bookableResource, List<MSProject.Resource> resources, string rateType)
        {
            // Text30 stores the id upper-cased, so the target is upper-cased too and compared
            // case-sensitively.
            string targetText = bookableResource["sensei_bookableresourceid"].ToString().ToUpper();
            return UpdateResource(bookableResource, resources, resource => resource.Text30.Equals(targetText), rateType);
        }

        public MSProject.Resource UpdateResourceByLocalId(string resourceId, Entity bookableResource, List<MSProject.Resource> resources, string rateType)
        {
            // resourceId is parsed for each resource checked, so a non-numeric id throws as soon
            // as the first non-null resource is tested.
            return UpdateResource(bookableResource, resources, resource => resource.UniqueID == int.Parse(resourceId), rateType);
        }

        public MSProject.Resource UpdateResourceByLocalGuid(string resourceGuid, Entity bookableResource, List<MSProject.Resource> resources, string rateType)
        {
            return UpdateResource(bookableResource, resources, resource => resource.Guid == resourceGuid, rateType);
        }


        /// <summary>
        /// Update a Resource from a bookable resource
        /// </summary>
        /// <param name="bookableResource">The bookable resource</param>
        /// <param name="resources">List of Project's Resources</param>
        /// <returns>The MSProject Resource</returns>
        private MSProject.Resource UpdateResource(Entity bookableResource, List<MSProject.Resource> resources, Func<MSProject.Resource, bool> matchCondition, string rateType)
        {
            MSProject.Resource matchedResource = null;

            // Find and update resource based on matching condition
            foreach (MSProject.Resource resource in resources)
            {
                // Only the first matching resource in the list is updated; later duplicates are
                // left untouched.
                if (resource != null && matchCondition(resource))
                {
                    matchedResource = resource;
                    UpdateResourceValues(bookableResource, resource);
                    break;
                }
            }

            // If no matching resource is found, create a new one
            if (matchedResource == null)
            {
                // CreateResource adds to the active project, not to the passed list, so a later
                // call with the same list will not find the new resource there.
                matchedResource = CreateResource(bookableResource);
            }

            // The comparison is case-sensitive, and any other rateType leaves StandardRate as it
            // was. Cost1 and Cost2 hold the N2-formatted strings written by UpdateResourceValues.
            switch (rateType)
            {
                case "Cost":
                    matchedResource.StandardRate = matchedResource.Cost1;
                    break;
                case "Sell":
                    matchedResource.StandardRate = matchedResource.Cost2;
                    break;
                default:
                    break;
            }

            return matchedResource;
        }

        /// <summary>
        /// Update rate for the active project.
        /// </summary>
        /// <param name="rate"></param>
        /// <param name="resourceRates"></param>
        /// <param name="matchCriteria"></param>
        private void UpdateRate(PayRate rate, List<Entity> resourceRates, Func<Entity, bool> matchCriteria)
        {
            // The matched Dataverse rate is removed from the list so SynchroniseCostRates does not
            // add it again as a new rate.
            Entity resourceRate = resourceRates.FirstOrDefault(matchCriteria);
            if (resourceRate != null)
            {
                //Rate in DataVerse
                if (resourceRate.TryGetAttributeValue<Money>("sensei_rate", out Money dataVerseRate) && dataVerseRate != null)
                {
                    rate.StandardRate = dataVerseRate.Value;
                }
                else
                {
                    // A record without a rate still claims this slot, but with a zero rate.
                    rate.StandardRate = 0;
                }
                rate.OvertimeRate = 0;

                resourceRates.Remove(resourceRate);

            }
            else
            {
                if (rate.Index == 1)// Project doesn't delete the first Rate.
                {
                    return;
                }
                else
                {
                    // Any other unmatched rate is deleted; the first one keeps its current values.
                    rate.Delete();
                }
            }
        }

        /// <summary>
        /// Reset Rates when no matched rates in Dataverse.
        /// </summary>
        /// <param name="rates"></param>
        private void ResetRates(PayRates rates)
        {
            // The collection is copied to a list first because Delete changes it during the loop;
            // the first rate is set to zero and all others are removed.
            foreach (MSProject.PayRate rate in rates.Cast<MSProject.PayRate>().ToList())
            {
                if (rate.Index == 1)
                {
                    rate.StandardRate = 0;
                    rate.OvertimeRate = 0;
                }
                else
                {
                    rate.Delete();
                }
            }

        }
        /// <summary>
        /// Update the Resource Cost Rates.
        /// </summary>
        /// <param name="resources"></param>
        /// <param name="costRates"></param>
        /// <param name="progressBarUpdate"></param>
        public void SynchroniseCostRates(List<MSProject.Resource> resources, EntityCollection costRates, DateTime defaultStart, IProgress<LoadingInput> progressBarUpdate)
        {
            //Default start time of day - Time of Start Date of Project.
            int startTime = defaultStart.Hour;
            // Dataverse effective dates are shifted by startTime to line up with Project rate
            // dates. For example, defaultStart at 08:30 gives 8, so a date at midnight becomes
            // 08:00 that day; minutes are ignored.
            int progress = 0;

            foreach (MSProject.Resource resource in resources)
            {
                progress++;
                // Reports a 1-based count, so the third of ten resources shows 3/10.
                progressBarUpdate.Report(new LoadingInput(true, $"{Properties.Resources.ResourceService_SynchroniseCostRates} - {progress}/{resources.Count}"));

                // A rate belongs to this resource when its bookable resource reference id,
                // upper-cased, equals Text30.
                List<Entity> costRatesByResource = costRates.Entities.Where(x => x.TryGetAttributeValue<EntityReference>("sensei_bookableresource", out EntityReference bookableResource) && bookableResource != null && bookableResource.Id.ToString().ToUpper() == resource.Text30).ToList();

                PayRates projectResourceRates = resource.CostRateTables[CostRateTable_A].PayRates;

                if (costRatesByResource.Count == 0)//Not matches in Dataverse
                {
                    ResetRates(projectResourceRates);
                }
                else
                {
                    // Copied to a list because UpdateRate may delete rates while the loop runs.
                    foreach (PayRate rate in projectResourceRates.Cast<PayRate>().ToList())
                    {
                        if (rate.Index == 1) // Fill in Empty date Rate first to cover with the earliest data.
                        {
                            UpdateRate(rate, costRatesByResource, x => !x.Contains("sensei_effectivedate"));
                        }
                        else
                        {
                            // A later rate matches a Dataverse rate only when that rate's shifted
                            // effective date equals the Project rate date exactly.
                            UpdateRate(rate, costRatesByResource, x => x.TryGetAttributeValue<DateTime>("sensei_effectivedate", out DateTime effectiveDate) && effectiveDate.AddHours(startTime) == rate.EffectiveDate);
                        }

                    }

                    //Add other rates.
                    foreach (Entity resourceRate in costRatesByResource)
                    {
                        // Whatever UpdateRate did not consume is added as a new rate; an entry
                        // with no effective date is passed DateTime.MinValue.
                        DateTime effectiveDate = DateTime.MinValue;
                        if (resourceRate.TryGetAttributeValue<DateTime>("sensei_effectivedate", out DateTime date))
                        {
                            effectiveDate = date.AddHours(startTime);
                        }

                        decimal rateValue = 0;

                        if (resourceRate.TryGetAttributeValue<Money>("sensei_rate", out Money value) && value != null)
                        {
                            rateValue = value.Value;
                        }

                        // Standard rate from Dataverse, or 0 when absent, with zero for the
                        // remaining two rate arguments.
                        projectResourceRates.Add(effectiveDate, rateValue, 0, 0);
                    }

                }

            }

        }

        /// <summary>
        /// Update a MSProject.Resource from a Entity
        /// </summary>
        /// <param name="bookableResource">The bookable resource</param>
        /// <param name="resource">The MSProject Resource</param>
        private void UpdateResourceValues(Entity bookableResource, MSProject.Resource resource)
        {
            // Overwrites the resource's fields from the entity every time. sensei_name and
            // sensei_bookableresourceid are read with the indexer, so both must be present on the
            // entity.
            resource.Name = (string)bookableResource["sensei_name"];
            bookableResource.TryGetAttributeValue<AliasedValue>("User.internalemailaddress", out AliasedValue mail);
            resource.EMailAddress = mail?.Value.ToString() ?? string.Empty;

            bookableResource.TryGetAttributeValue("sensei_resourcetype", out OptionSetValue value);
            // A missing option set becomes 0 and is mapped by GetResourceType; a Generic type also
            // sets EnterpriseGeneric.
            resource.Text2 = GetResourceType(value?.Value ?? 0);
            resource.EnterpriseGeneric = resource.Text2.Equals("Generic");

            bookableResource.TryGetAttributeValue("sensei_primaryrole", out EntityReference primaryRole);
            // Uses the role name when a primary role reference exists. Otherwise Generic resources
            // get an empty role and all others get their own name.
            resource.Text1 = (primaryRole != null && !primaryRole.Equals(String.Empty)) ? primaryRole.Name : resource.Text2.Equals("Generic") ? String.Empty : resource.Name;

            bookableResource.TryGetAttributeValue("sensei_cost", out Money cost);
            // Stored as N2 text, so 1234.5 becomes 1,234.50 under a culture with comma grouping; a
            // missing value becomes an empty string.
            resource.Cost1 = cost?.Value.ToString("N2") ?? String.Empty;

            bookableResource.TryGetAttributeValue("sensei_sellrate", out Money sell);
            resource.Cost2 = sell?.Value.ToString("N2") ?? String.Empty;

            // The upper-cased id that the Text30 lookups in this class and in
            // ResourceMappingService.FilterMatchingResources compare against.
            resource.Text30 = bookableResource["sensei_bookableresourceid"].ToString().ToUpper();
            // Points to the record by its entity Id, using the organization URL cached at
            // construction.
            string hyperLink = $"{UriString}/main.aspx?pagetype=entityrecord&etn=sensei_bookableresource&id={bookableResource.Id.ToString()}";
            resource.Hyperlink = hyperLink;
            resource.HyperlinkAddress = hyperLink;
        }

        /// <summary>
        /// Maps the option set value to the label stored in Text2; values outside the three known
        /// types give Unknown.
        /// </summary>
        private string GetResourceType(int v)
        {
            switch (v)
            {
                case (int)BookableResource.BookableResourceTypes.Named:
                    return "Named";

                case (int)BookableResource.BookableResourceTypes.Generic:
                    return "Generic";

                case (int)BookableResource.BookableResourceTypes.External:
                    return "External";

                default:
                    return "Unknown";
            }
        }
    }
}
