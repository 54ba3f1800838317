using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using Veltebex.AddIn.Components.Controls;
using Veltebex.AddIn.Components.Forms;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using Veltebex.Stubs.Dataverse;
using Xunit;
using Task = Microsoft.Office.Interop.MSProject.Task;
using Application = System.Windows.Forms.Application;
using CheckedState = Veltebex.AddIn.Components.Controls.TriStateTreeView.CheckedState;

namespace Veltebex.AddIn.Tests
{
    /// <summary>
    /// Update on a linked, published plan whose team was built (Alice = Alex Wilber, Bob = Lee Gu, Carol = Megan Bowen),
    /// with approved timesheets added to the Dataverse stand-in.
    /// </summary>
    public class TimesheetImportTests
    {
        /// <summary>
        /// The remote project the plan is linked to, and a remote task that has no counterpart in
        /// the plan.
        /// </summary>
        static readonly Guid VeltebexProject = new Guid("d0000001-0000-4000-8000-000000000201"), SeedWireframes = new Guid("d0000001-0000-4000-8000-000000000301");
        /// <summary>
        /// The three bookable resources, in the order of the plan resources' UniqueIDs.
        /// </summary>
        static readonly Guid Alex = new Guid("d0000001-0000-4000-8000-000000000500"), Lee = new Guid("d0000001-0000-4000-8000-000000000501"), Megan = new Guid("d0000001-0000-4000-8000-000000000502");
        /// <summary>
        /// First days of the periods the tests approve.
        /// </summary>
        static readonly DateTime Oct5 = new DateTime(2026, 10, 5), Oct12 = new DateTime(2026, 10, 12), Nov2 = new DateTime(2026, 11, 2), Nov9 = new DateTime(2026, 11, 9);

        ProjectHost.ProjectHost host;
        Project plan;
        IOrganizationService dataverse;
        ProjectController controller;
        /// <summary>
        /// Period name to period record id, so several sheets for one period share a single period
        /// record instead of creating duplicates.
        /// </summary>
        readonly Dictionary<string, Guid> periods = new Dictionary<string, Guid>();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own plan copy and
        /// store; the setup runs on the UI thread because the plan and the controller belong to it.
        /// </summary>
        public TimesheetImportTests() => Ui.Run(() =>
        {
            host = TestPlans.OpenSample();
            plan = host.Application.ActiveProject;
            var store = new DataverseStore(Path.Combine(Path.GetDirectoryName(plan.FullName), "dataverse.json"));
            var client = DataverseStandIn.CreateServiceClient(store, store.Environments[0].UniqueName, new Guid("d0000001-0000-4000-8000-000000000100"));
            dataverse = client;
            controller = host.AddIn.GetProjectController(plan);
            // The one client serves as both ServiceClient and OrgService, and the ids are set
            // directly, also as document properties, so the controller counts as linked without
            // any connect dialog.
            controller.ServiceClient = client;
            controller.OrgService = client;
            controller.ProjectId = "7c9e6679-7425-40de-944b-e07fc1f90ae7";
            controller.ConnectedProjectId = VeltebexProject.ToString();
            Utilities.SetDocumentProperty("ProjectId", plan, controller.ProjectId);
            Utilities.SetDocumentProperty("ConnectedProjectId", plan, controller.ConnectedProjectId);
            controller.IsConnected = true;

            var team = new[] { Alex, Lee, Megan };
            // UniqueID - 1 indexes the team, so resources with UniqueID 1 to 3 map to the three
            // GUIDs in order; any other UniqueID would throw IndexOutOfRangeException.
            foreach (Resource resource in plan.Resources)
                resource.Text30 = team[resource.UniqueID - 1].ToString().ToUpper();
            foreach (Task task in plan.Tasks)
            {
                // Each remote assignment carries the plan assignment's Guid as its external id and
                // points at the bookable resource of the plan resource with that name.
                var taskId = dataverse.Create(new Entity("sensei_task") { ["sensei_name"] = task.Name, ["sensei_project"] = new EntityReference("sensei_project", VeltebexProject) });
                task.Text30 = taskId.ToString().ToUpper();
                foreach (Assignment assignment in task.Assignments)
                    dataverse.Create(new Entity("sensei_resourceassignment")
                    {
                        ["sensei_task"] = new EntityReference("sensei_task", taskId),
                        ["sensei_resource"] = new EntityReference("sensei_bookableresource", team[plan.Resources[assignment.ResourceName].UniqueID - 1]),
                        ["sensei_externalassignmentid"] = assignment.Guid,
                    });
            }
        });

        /// <summary>
        /// Adds one sheet in the named period for the resource, with one row for the task and one
        /// hours record per value: the first on firstDay, each next a day later. For example, hours
        /// 4, 4 give 4 h on firstDay and 4 h on the day after. task is either a remote task Guid,
        /// used as is, or a plan task name whose Text30 holds the id. Every call adds a new sheet
        /// and row, even when the period, resource and task repeat.
        /// </summary>
        void Approve(Guid resource, object task, string period, DateTime firstDay, params decimal[] hours)
        {
            var taskId = task is Guid id ? id : new Guid(plan.Tasks[task].Text30);
            if (!periods.TryGetValue(period, out var periodId))
                periods[period] = periodId = dataverse.Create(new Entity("sensei_timesheetperiod") { ["sensei_name"] = period, ["sensei_startdate"] = firstDay });
            var sheet = dataverse.Create(new Entity("sensei_timesheet") { ["sensei_name"] = period, ["sensei_timesheetperiod"] = new EntityReference("sensei_timesheetperiod", periodId), ["sensei_bookableresource"] = new EntityReference("sensei_bookableresource", resource), ["sensei_timesheetstatus"] = new OptionSetValue(955000002) });
            var row = dataverse.Create(new Entity("sensei_timesheetrow") { ["sensei_timesheet"] = new EntityReference("sensei_timesheet", sheet), ["sensei_project"] = new EntityReference("sensei_project", VeltebexProject), ["sensei_task"] = new EntityReference("sensei_task", taskId) });
            for (int day = 0; day < hours.Length; day++)
                dataverse.Create(new Entity("sensei_timesheetdata") { ["sensei_timesheetrow"] = new EntityReference("sensei_timesheetrow", row), ["sensei_date"] = firstDay.AddDays(day), ["sensei_hours"] = hours[day] });
        }

        // The ribbon's Update: the form built as ProjectController.BtnUpdate_Click builds it, shown (not modally) until it has compared.
        TimesheetActualsImportForm OpenUpdate()
        {
            // The mapping service is shared by the combined, local and remote timesheet services.
            var mapping = new ResourceMappingService(controller.DataverseService);
            var form = new TimesheetActualsImportForm(new TimesheetService(mapping, new LocalTimesheetService(mapping), new RemoteTimesheetService(mapping)));
            form.Show();
            // Show returns at once, unlike ShowDialog, so WaitFor can pump this thread's messages
            // while the form loads; after 60 s the test fails.
            Ui.WaitFor(() => form.Button_Apply.Enabled, 60);
            return form;
        }

        // Apply, then wait for the comparison that follows the import.
        static void Apply(TimesheetActualsImportForm form)
        {
            // The old root is kept because the comparison after the import replaces it. Waiting
            // only for some root node would pass at once.
            var compared = form.TreeView_Periods.Nodes[0];
            form.Button_Apply.PerformClick();
            Ui.WaitFor(() => form.TreeView_Periods.Nodes.Count > 0 && form.TreeView_Periods.Nodes[0] != compared, 60);
        }

        // The assignment's actual work, in hours, on each of the days from the first.
        double[] ActualHours(string task, string resource, DateTime first, int days)
        {
            // Single throws unless exactly one of the task's assignments has that resource name.
            var assignment = plan.Tasks[task].Assignments.Cast<Assignment>().Single(a => a.ResourceName == resource);
            // Actual work comes back per day in minutes, so 480 becomes 8. A day whose value is
            // not a double counts as 0.
            return assignment.TimeScaleData(first, first.AddDays(days), PjAssignmentTimescaledData.pjAssignmentTimescaledActualWork, PjTimescaleUnit.pjTimescaleDays, 1)
                .Cast<TimeScaleValue>().Select(v => v.Value is double minutes ? minutes / 60 : 0).ToArray();
        }

        [Fact]
        public void UpdateListsTheDifferingLinesAndAppliesTheCheckedPeriod() => Ui.Run(() =>
        {
            // Four lines for the plan's Build task over two periods, and one more for a remote
            // task that the plan lacks.
            Approve(Alex, "Build", "2026-W45", Nov2, 8, 8, 8, 8, 8);
            Approve(Megan, "Build", "2026-W45", Nov2, 4, 4, 4, 4, 4);
            Approve(Alex, "Build", "2026-W46", Nov9, 6, 6, 6, 6, 6);
            Approve(Megan, "Build", "2026-W46", Nov9, 2, 2, 2, 2, 2);
            Approve(Alex, SeedWireframes, "2026-W45", Nov2, 3);

            var form = OpenUpdate();
            var periods = form.TreeView_Periods.Nodes[0].Nodes.Cast<TreeNode>().ToList();
            Assert.Equal(new[] { "2026-W45", "2026-W46" }, periods.Select(p => p.Text));
            Assert.Equal(new[] { "Alex Wilber", "Megan Bowen" }, periods[1].Nodes.Cast<TreeNode>().Select(r => r.Text).OrderBy(n => n));
            var lines = form.ListView_Timesheets.Items.Cast<ListViewItem>().ToList();
            // The missing task's line is an error line, not a TimesheetListItem, so the four Build
            // lines are all that count.
            Assert.Equal(4, lines.Count(l => l.Tag is TimesheetListItem));
            // The eighth column of the error line names the missing task together with its
            // upper-cased id.
            Assert.Contains("Task Wireframes-" + SeedWireframes.ToString().ToUpper() + " is missing from the MPP", lines.Select(l => l.SubItems[7].Text));

            periods[1].Checked = false;
            Assert.Equal(new[] { "2026-W46", "2026-W46" }, form.ListView_Timesheets.Items.Cast<ListViewItem>().Select(l => l.Tag).OfType<TimesheetListItem>().Select(l => l.Period));
            Apply(form);

            // Only the first period, which is still checked, is imported: 8 h and 4 h a day for
            // its five days and nothing on the second period's days. Afterwards the comparison
            // lists only the second period.
            Assert.Equal(new double[] { 8, 8, 8, 8, 8, 0, 0, 0, 0, 0, 0, 0 }, ActualHours("Build", "Alice Martin", Nov2, 12));
            Assert.Equal(new double[] { 4, 4, 4, 4, 4, 0, 0, 0, 0, 0, 0, 0 }, ActualHours("Build", "Carol Diaz", Nov2, 12));
            Assert.Equal(new[] { "2026-W46" }, form.TreeView_Periods.Nodes[0].Nodes.Cast<TreeNode>().Select(p => p.Text));
        });

        [Fact]
        public void ComparisonListsChangesOverrunsAndMissingTasksOrResources() => Ui.Run(() =>
        {
            // These five approvals give three comparable lines, one sheet for a task the plan
            // lacks, and one for a resource that is not assigned to the task.
            Approve(Megan, "Build", "2026-W45", Nov2, 4, 4);                      // the plan has no actuals yet
            Approve(Alex, "Discovery workshops", "2026-W41", Oct5, 8, 8, 8, 8, 6); // the plan has 8 h a day
            Approve(Lee, "Wireframes", "2026-W42", Oct12, 8, 8, 10, 10, 10);      // more than the assignment's 40 h
            Approve(Alex, SeedWireframes, "2026-W42", Oct12, 3);                   // a task the plan lacks
            Approve(Lee, "Build", "2026-W45", Nov2, 5);                            // a resource the task lacks

            var shown = OpenUpdate().ListView_Timesheets.Items.Cast<ListViewItem>().Select(item => item.Tag).ToList();
            var lines = shown.OfType<TimesheetListItem>().ToDictionary(l => l.TaskName + "/" + l.BookableResourceName, l => (l.Completed, l.CompletedDelta, l.Remaining, l.Overrun));
            // The missing task and the missing resource appear as TimesheetError entries, not as
            // lines.
            Assert.Equal(3, lines.Count);
            // The expected values fit completed as the sum of the approved hours, delta as
            // completed minus the plan's actuals, and remaining as the assignment's work minus
            // completed. Here that gives 4+4 = 8, a delta of 8, and 240 - 8 = 232.
            Assert.Equal((8m, 8m, 232m, false), lines["Build/Megan Bowen"]);
            // 8+8+8+8+6 = 38 against 40 h of actuals gives a delta of -2, and 40 - 38 leaves 2.
            Assert.Equal((38m, -2m, 2m, false), lines["Discovery workshops/Alex Wilber"]);
            // 8+8+10+10+10 = 46 against a 40 h assignment gives a remaining of -6, which sets
            // Overrun. The delta of 30 fits 16 h of existing actuals.
            Assert.Equal((46m, 30m, -6m, true), lines["Wireframes/Lee Gu"]);
            // The errors are ordered by task name so the comparison does not depend on list order.
            Assert.Equal(new[] { (ErrorType.Resource, "Build"), (ErrorType.Task, "Wireframes") },
                shown.OfType<TimesheetError>().Select(e => (e.Type, e.TaskName)).OrderBy(e => e.TaskName));
        });

        [Fact]
        public void ApplyKeepsTheActualsBeforeTheProtectedDate() => Ui.Run(() =>
        {
            // Date10 is set three days after the period's first day. Days before it keep the
            // plan's 8 h, and days from it on take the timesheet's 6 h, giving 8, 8, 8, 6, 6.
            plan.Tasks["Discovery workshops"].Date10 = Oct5.AddDays(3);
            Approve(Alex, "Discovery workshops", "2026-W41", Oct5, 6, 6, 6, 6, 6);

            var form = OpenUpdate();
            Apply(form);

            Assert.Equal(new double[] { 8, 8, 8, 6, 6 }, ActualHours("Discovery workshops", "Alice Martin", Oct5, 5));
        });

        [Fact]
        public void ApplyAddsUpTheRowsOfOneDayInAPlanWithUnpublishedTasks() => Ui.Run(() =>
        {
            // Clearing Text30 leaves these two tasks without a remote id.
            plan.Tasks["Design"].Text30 = plan.Tasks["Go-live"].Text30 = "";   // two tasks without assignments, not published yet
            Approve(Megan, "Build", "2026-W45", Nov2, 4, 4);
            // This second sheet adds a row with 2 h for the same first day, so the import must sum
            // 4 + 2 = 6 for that day, then 4, then 0.
            Approve(Megan, "Build", "2026-W45", Nov2, 2);                        // a second row for the first day

            TimesheetActualsImportForm form;
            using (ConnectionTests.DriveDialogs(null, null))
                Apply(form = OpenUpdate());

            Assert.Equal(new double[] { 6, 4, 0 }, ActualHours("Build", "Carol Diaz", Nov2, 3));
            // The only period has been applied, so the comparison afterwards has no period nodes.
            Assert.Empty(form.TreeView_Periods.Nodes[0].Nodes);
        });

        // Reports on the reporting thread, as it happens
        sealed class Reports : IProgress<LoadingInput>
        {
            readonly Action<LoadingInput> report;
            public Reports(Action<LoadingInput> report) => this.report = report;
            /// <summary>
            /// Progress&lt;T&gt; would post the handler to the UI context to run later. Here the
            /// handler runs inside the service's own Report call, so a cancel takes effect while
            /// the retrieval is still running.
            /// </summary>
            public void Report(LoadingInput value) => report(value);
        }

        [Fact]
        public void ClosingWhileTheTimesheetsAreProcessedCancelsTheirRetrieval() => Ui.Run(async () =>
        {
            Approve(Megan, "Build", "2026-W45", Nov2, 4, 4);
            var closing = new CancellationTokenSource();
            // The token is cancelled from inside the first report whose message contains " - 1/",
            // which is while the timesheets are being processed.
            var progress = new Reports(report => { if (report.Message.Contains(" - 1/")) closing.Cancel(); });

            var service = new RemoteTimesheetService(new ResourceMappingService(controller.DataverseService));
            // ThrowsAnyAsync accepts OperationCanceledException or any subclass, such as
            // TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.GetRemoteTimesheetDataAsync(controller, progress, closing.Token));
        });

        [Fact]
        public void TreeCheckStatesPassDownToChildrenAndUpToParents() => Ui.Run(() =>
        {
            var tree = new TriStateTreeView();
            var all = tree.Nodes.Add("All periods");
            var week = all.Nodes.Add("2026-W45");
            var alice = week.Nodes.Add("Alice");
            week.Nodes.Add("Carol");
            all.Nodes.Add("2026-W46").Nodes.Add("Alice");
            // The tree shows its tri-state through StateImageIndex, read here as a CheckedState.
            CheckedState State(TreeNode node) => (CheckedState)node.StateImageIndex;

            all.Checked = true;
            Assert.All(new[] { all, week, alice }, node => Assert.Equal(CheckedState.Checked, State(node)));
            // Unchecking one child leaves its week and the root Mixed, because each now has both
            // checked and unchecked descendants.
            alice.Checked = false;
            Assert.Equal(new[] { CheckedState.Mixed, CheckedState.Mixed, CheckedState.Unchecked }, new[] { all, week, alice }.Select(State).ToArray());
            // Checking the week rechecks all of its children. The root becomes Checked again
            // because the other week is still checked.
            week.Checked = true;
            Assert.True(new[] { all, week, alice }.All(node => node.Checked && State(node) == CheckedState.Checked));
            // Unchecking the week clears its children. The root turns Mixed because the other week
            // is still checked.
            week.Checked = false;
            Assert.Equal(new[] { CheckedState.Mixed, CheckedState.Unchecked, CheckedState.Unchecked }, new[] { all, week, alice }.Select(State).ToArray());
        });
    }
}
