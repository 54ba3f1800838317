/*
 * Drives BuildTeamForm over a linked plan whose resources start unmapped. It adds three Veltebex
 * resources, replaces one local resource, removes another, and confirms with OK. The test then
 * checks the plan's resulting resources, the fields copied onto an added one, and the resource
 * mapping saved to the environment's desktop config rows.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Veltebex.AddIn.Components.Forms;
using Veltebex.AddIn.Services;
using Microsoft.Office.Interop.MSProject;
using Xunit;

namespace Veltebex.AddIn.Tests
{
    public class BuildTeamTests
    {
        /// <summary>
        /// Veltebex id of Alex Wilber, expected both in his Text30 and in the saved mapping.
        /// </summary>
        const string Alex = "D0000001-0000-4000-8000-000000000500";

        /// <summary>
        /// Clearing first makes the given names the only selection. A name missing from the list is
        /// skipped without error.
        /// </summary>
        static void Select(ListView list, params string[] names)
        {
            list.SelectedItems.Clear();
            foreach (ListViewItem item in list.Items)
                item.Selected = names.Contains(item.Text);
        }

        [Fact]
        public void BuildTeamAddsReplacesAndRemovesResourcesAndSavesTheMapping() => Ui.Run(() =>
        {
            var linked = new LinkedPlan(mapResources: false);
            var form = new BuildTeamForm(new ResourceMappingService(linked.Controller.DataverseService));
            form.Show();
            // Both lists fill after Show, so the test waits for four global and three local
            // resources before selecting.
            Ui.WaitFor(() => form.List_GlobalResources.Items.Count == 4 && form.List_LocalResources.Items.Count == 3);

            // Developer is added alongside two named people and is later checked as a generic
            // resource.
            Select(form.List_GlobalResources, "Alex Wilber", "Lee Gu", "Developer");
            form.Button_Add.PerformClick();
            Select(form.List_GlobalResources, "Megan Bowen");
            Select(form.List_LocalResources, "Carol Diaz");
            form.Button_Replace.PerformClick();
            Select(form.List_LocalResources, "Bob Chen");
            form.Button_Remove.PerformClick();
            ((Button)form.Controls["ButtonOk"]).PerformClick();
            Ui.WaitFor(() => form.IsDisposed);

            var resources = linked.Plan.Resources.Cast<Resource>().ToDictionary(r => r.Name);
            // The locals start as Alice Martin, Bob Chen and Carol Diaz. Three are added, Megan
            // replaces Carol and Bob is removed, which leaves these five names.
            Assert.Equal(new[] { "Alex Wilber", "Alice Martin", "Developer", "Lee Gu", "Megan Bowen" }, resources.Keys.OrderBy(n => n));
            var alex = resources["Alex Wilber"];
            Assert.Equal(Alex, alex.Text30);
            // Text1 carries the added resource's role, here the generic Developer.
            Assert.Equal("Developer", alex.Text1);
            Assert.Equal(450.0, (double)alex.Cost1);
            Assert.Equal("Veltebex Default Calendar", alex.BaseCalendar);
            // The Veltebex rate of 480 must appear among the pay rates of cost rate table A.
            Assert.Contains(alex.CostRateTables["A"].PayRates.Cast<PayRate>(), r => r.StandardRate == 480.0);
            Assert.True(resources["Developer"].EnterpriseGeneric);
            // Megan Bowen is expected at unique ID 3, not at a new ID after the added resources.
            Assert.Equal(3, resources["Megan Bowen"].UniqueID);
            Assert.Equal("Veltebex UK Part Time", resources["Lee Gu"].BaseCalendar);

            // The mapping is one config row keyed resourceMapping, and its value is the text
            // searched below.
            var mapping = (string)linked.Store.GetEnvironment(LinkedPlan.Environment).Rows("sensei_projectdesktop_config")
                .Single(r => (string)r["sensei_key"] == "resourceMapping")["sensei_value"];
            // The id is matched ignoring case, so the stored guid may be in either case.
            Assert.Contains(Alex, mapping, StringComparison.OrdinalIgnoreCase);
            Assert.DoesNotContain("Bob Chen", mapping);
        });
    }
}
