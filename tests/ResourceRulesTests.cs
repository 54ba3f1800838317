/*
 * Checks resource and calendar rules. ResourceDelta must detect changes past a null resource
 * entry, and mapping must work by stored Text30 id and by email or close name. It also covers the
 * bookable resource name limit on a record without a name, cost rate synchronisation, the finance
 * sync default, and enterprise calendar naming and working hours. Calendar exception conversion is
 * checked too. Most tests build Entity records by hand instead of reading the store.
 */
using System;
using Task = System.Threading.Tasks.Task;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using Xunit;

namespace Veltebex.AddIn.Tests
{
    public class ResourceRulesTests
    {
        /// <summary>
        /// Builds a cost rate row for a bookable resource id; without from, no effective date
        /// column is set.
        /// </summary>
        static Entity CostRate(string resource, decimal rate, DateTime? from = null)
        {
            var entity = new Entity("sensei_resourcecostrate", Guid.NewGuid());
            entity["sensei_bookableresource"] = new EntityReference("sensei_bookableresource", new Guid(resource));
            entity["sensei_rate"] = new Money(rate);
            if (from != null) entity["sensei_effectivedate"] = from.Value;
            return entity;
        }

        [Fact]
        public void ResourceDeltaAndMappingListTheResourcesPastABlankRow() => Ui.Run(() =>
        {
            var plan = (Veltebex.ProjectHost.HostProject)TestPlans.OpenSample().Application.ActiveProject;
            // The null entry stands in the resource list, and the delta must still reach the
            // resources after it.
            plan.AllResources.Add(null);
            var resources = plan.Resources;

            // The first call reports all 3 resources, and a second call with nothing changed
            // reports none.
            Assert.Equal(3, ResourceDelta.GenerateResourceDelta(resources).Count);
            Assert.Empty(ResourceDelta.GenerateResourceDelta(resources));
            // Changing one field of one resource brings only that resource back.
            resources[2].Text1 = "Designer";
            Assert.Equal(new[] { "Bob Chen" }, ResourceDelta.GenerateResourceDelta(resources).Select(r => r.Name));

            var bob = new Entity("sensei_bookableresource", Guid.NewGuid());
            bob["sensei_bookableresourceid"] = bob.Id;
            // Text30 holds the id upper-cased, while the mapping ends up with Guid.ToString's
            // lower-case form.
            resources[2].Text30 = bob.Id.ToString().ToUpper();
            var config = new Config { ResourceMappings = new List<ResourceMapping> { new ResourceMapping { LocalResourceGuid = resources[2].Guid } } };
            // The mapping is filled from the id in the local resource's Text30, and this path
            // needs no service, so null is passed.
            new ResourceMappingService(null).FilterMatchingResources(config, new EntityCollection(new List<Entity> { bob }), resources);
            Assert.Equal(bob.Id.ToString(), config.ResourceMappings.Single().RemoteResourceGuid);
        });

        [Fact]
        public void BookableResourceNameLimitPassesOverARecordWithoutAName()
        {
            var partial = new Entity("sensei_bookableresource", Guid.NewGuid());
            // The same instance comes back, and no name is added.
            Assert.Same(partial, BookableResource.ApplyBookableResourceNameLimit(partial));
            Assert.False(partial.Contains("sensei_name"));
        }

        [Fact]
        public void CostRatesFollowVeltebexAndResetWithoutRates() => Ui.Run(() =>
        {
            var linked = new LinkedPlan(mapResources: false);
            var resources = ResourceDelta.GetLocalResources(linked.Plan.Resources);
            // One resource has two remote rates; the other has none remotely but a local pay rate.
            const string withRates = "D0000001-0000-4000-8000-000000000500";
            resources[0].Text30 = withRates;
            resources[1].Text30 = "D0000001-0000-4000-8000-000000000501";
            resources[1].CostRateTables["A"].PayRates.Add(new DateTime(2026, 1, 1), 90);
            var rates = new EntityCollection(new List<Entity> { CostRate(withRates, 100), CostRate(withRates, 120, new DateTime(2027, 1, 1)) });

            // The base date's time of day, 8:00, is carried onto the dated rate's effective date.
            new ResourceService().SynchroniseCostRates(resources, rates, new DateTime(1899, 12, 30, 8, 0, 0), new Progress<LoadingInput>());

            var alice = resources[0].CostRateTables["A"].PayRates.Cast<PayRate>().ToList();
            // The resource with remote rates gets both, the undated one first.
            Assert.Equal(new[] { 100.0, 120.0 }, alice.Select(r => (double)r.StandardRate));
            Assert.Equal(new DateTime(2027, 1, 1, 8, 0, 0), (DateTime)alice[1].EffectiveDate);
            // A resource with no remote rates is reset to a single rate of 0, and its local rate
            // is dropped.
            Assert.Equal(new[] { 0.0 }, resources[1].CostRateTables["A"].PayRates.Cast<PayRate>().Select(r => (double)r.StandardRate));
        });

        [Fact]
        public void FinanceSyncFallsBackToItsDefaultSetting() => Ui.Run(() =>
        {
            var linked = new LinkedPlan(mapResources: false);
            // Deleting this config row removes the finance sync setting, so the default RateType
            // "Cost" is returned.
            linked.Controller.OrgService.Delete("sensei_senseiconfigsettings", new Guid("d0000001-0000-4000-8000-000000000071"));
            Assert.Equal("Cost", Task.Run(() => new BusinessValidationService(linked.Controller.DataverseService).GetResourceFinanceSyncConfig()).Result.RateType);
        });

        /// <summary>
        /// Type 955000001 maps to "Veltebex " plus the calendar name, or to the default calendar
        /// when there is no reference; type 955000000 gives an empty string.
        /// </summary>
        [Theory]
        [InlineData(955000001, null, "Veltebex Default Calendar")]
        [InlineData(955000001, "UK Part Time", "Veltebex UK Part Time")]
        [InlineData(955000000, null, "")]
        public void ResourceCalendarMapsToItsEnterpriseCalendar(int type, string calendar, string expected) => Ui.Run(() =>
        {
            var reference = calendar == null ? null : new EntityReference("sensei_enterprisecalendar", Guid.NewGuid()) { Name = calendar };
            Assert.Equal(expected, CalendarService.GetBaseEnterpriseCalendarNameToMap(new OptionSetValue(type), reference));
        });

        [Fact]
        public void CalendarExceptionsOfAnEnterpriseCalendarConvertWithoutAResource()
        {
            var holiday = new Entity("sensei_calendarexception", Guid.NewGuid());
            holiday["sensei_name"] = "Christmas Day";
            holiday["sensei_enterprisecalendar"] = new EntityReference("sensei_enterprisecalendar", Guid.NewGuid());
            holiday["sensei_from"] = new DateTime(2024, 12, 25);
            holiday["sensei_to"] = new DateTime(2024, 12, 25, 23, 59, 0);

            var converted = Models.CalendarException.ConvertEntityCollectionOfCalendarExceptionsToCalendarExceptions(new EntityCollection(new List<Entity> { holiday })).Single();
            // An exception that belongs to a calendar has no resource, so it converts with
            // Guid.Empty.
            Assert.Equal(("Christmas Day", Guid.Empty, new DateTime(2024, 12, 25)), (converted.CalendarExceptionName, converted.CalendarExceptionBookableResource, converted.CalendarExceptionFrom));
        }

        [Fact]
        public void EnterpriseCalendarSetsWorkingDaysAndHours() => Ui.Run(() =>
        {
            var linked = new LinkedPlan(mapResources: false);
            var project = linked.Plan;
            var lee = new Entity("sensei_bookableresource", Guid.NewGuid());
            lee["sensei_resourcetype"] = new OptionSetValue(955000001);
            lee["sensei_enterprisecalendar"] = new EntityReference("sensei_enterprisecalendar", new Guid("d0000001-0000-4000-8000-000000000410")) { Name = "UK Part Time" };

            // Run off the forms' thread and waited on, as in LinkedPlan.
            Task.Run(() => CalendarService.ProcessBookableResourceBaseCalendars(project, linked.Controller, new EntityCollection(new List<Entity> { lee }))).Wait();

            var days = project.BaseCalendars.Cast<Calendar>().Single(c => c.Name == "Veltebex UK Part Time").WeekDays.Cast<WeekDay>().ToDictionary(d => d.Name);
            // Hours come from the stored calendar: Monday has a shift, and Friday has none, so it
            // is non-working.
            Assert.Equal("09:00 AM", (string)days["Mon"].Shift1.Start);
            Assert.Equal("03:00 PM", (string)days["Mon"].Shift1.Finish);
            Assert.Null(days["Fri"].Shift1.Start);
            // The default calendar is created alongside the mapped one.
            Assert.Contains(project.BaseCalendars.Cast<Calendar>(), c => c.Name == "Veltebex Default Calendar");
        });

        [Fact]
        public void MappingMatchesByEmailThenByCloseName() => Ui.Run(() =>
        {
            var alex = new Entity("sensei_bookableresource", Guid.NewGuid());
            alex["sensei_name"] = "Alex Wilber";
            // The email arrives as an aliased value from the linked system user.
            alex["User.internalemailaddress"] = new AliasedValue("systemuser", "internalemailaddress", "alex@contoso.example");
            var lee = new Entity("sensei_bookableresource", Guid.NewGuid());
            lee["sensei_name"] = "Lee Gu";
            var config = new Config
            {
                ResourceMappings = new List<ResourceMapping>
                {
                    new ResourceMapping { LocalResourceName = "A. Wilber", LocalResourceEmail = "alex@contoso.example" },
                    new ResourceMapping { LocalResourceName = "Lee Gru", LocalResourceEmail = "" },
                    new ResourceMapping { LocalResourceName = "Carol Diaz", LocalResourceEmail = "" },
                }
            };

            // The first mapping matches by email despite a different name, and the second matches
            // a close name. The third has no candidate, so its remote id stays null.
            new ResourceMappingService(null).MatchResources(config, new EntityCollection(new List<Entity> { alex, lee }));

            var m = config.ResourceMappings;
            Assert.Equal((alex.Id.ToString(), MatchType.Match), (m[0].RemoteResourceGuid, m[0].Type.Item1));
            Assert.Equal((lee.Id.ToString(), MatchType.FuzzyMatch, MatchField.Name), (m[1].RemoteResourceGuid, m[1].Type.Item1, m[1].Type.Item2));
            Assert.Equal((null, MatchType.NoMatch), (m[2].RemoteResourceGuid, m[2].Type.Item1));
        });
    }
}
