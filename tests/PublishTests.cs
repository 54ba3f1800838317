/*
 * Publishes a linked plan in full for two environments and then republishes twice. After the first
 * publish it checks the task rows, their parents, the assignments, the dependencies, the project's
 * dates and effort, the sync date and a single document row. It then renames one task and
 * publishes again, comparing modifiedon values to see which rows were rewritten. Last, it deletes
 * a task and publishes once more, then checks that the rows and counts still match the plan.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Xunit;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Veltebex.AddIn.Tests
{
    public class PublishTests
    {
        /// <summary>
        /// In the first case three custom field mappings fail and the rename rewrites only its own
        /// row. In the second none fail and every task row is rewritten.
        /// </summary>
        [Theory]
        [InlineData("unq7c1e0a2b", "d0000001-0000-4000-8000-000000000200", "GBP", true, "Cost Code,Risk Score,Priority")]
        [InlineData("unq2b8e6d47", "d0000003-0000-4000-8000-000000000200", "EUR", false, "")]
        public void PublishFillsTheLinkedProjectAndRepublishesTheEditedTask(string environment, string projectId, string currency, bool hashDelta, string failedMappings) => Ui.Run(() =>
        {
            var linked = new LinkedPlan(environment, projectId, currency);
            var plan = linked.Plan;
            var planTasks = plan.Tasks.Cast<MSProject.Task>().ToList();

            var failed = linked.Publish();

            // Failed mappings are joined by their MS Project field name, in error order.
            Assert.Equal(failedMappings, string.Join(",", failed.Errors.Select(e => e.MSProjectField)));
            var rows = linked.Tasks();
            // Rows are matched to tasks through the id that publishing writes into Text30.
            Entity Row(MSProject.Task t) => rows.Single(r => r.Id.ToString() == t.Text30);
            Assert.Equal(planTasks.Select(t => t.Name), planTasks.Select(t => Row(t).GetAttributeValue<string>("sensei_name")));
            Assert.Equal(planTasks.Count, rows.Length);
            // Top-level tasks have no parent row, and deeper tasks reference their outline
            // parent's row.
            Assert.All(planTasks, t => Assert.Equal(t.OutlineLevel > 1 ? Row(t.OutlineParent).Id : (Guid?)null, Row(t).GetAttributeValue<EntityReference>("sensei_parenttask")?.Id));
            bool OfPlan(Entity e) => rows.Any(r => r.Id == e.GetAttributeValue<EntityReference>("sensei_task")?.Id);
            var assignments = linked.Rows("sensei_resourceassignment", OfPlan);
            Assert.Equal(planTasks.Sum(t => t.Assignments.Count), assignments.Length);
            var links = linked.Rows("sensei_taskdependency", OfPlan);
            Assert.Equal(planTasks.Sum(t => t.PredecessorTasks.Cast<object>().Count()), links.Length);
            Assert.All(links, d => Assert.Equal(955000002, d.GetAttributeValue<OptionSetValue>("sensei_type").Value));

            var project = linked.Rows("sensei_project", p => p.Id == linked.ProjectId).Single();
            Assert.Equal(((DateTime)plan.ProjectSummaryTask.Start).Date, project.GetAttributeValue<DateTime>("sensei_projectstart").ToLocalTime().Date);
            Assert.Equal(((DateTime)plan.ProjectSummaryTask.Finish).Date, project.GetAttributeValue<DateTime>("sensei_projectfinish").ToLocalTime().Date);
            // Work is held in minutes, so dividing by 60 gives hours, compared to 3 decimal
            // places.
            Assert.Equal(((double)plan.RemainingWork + (double)plan.ActualWork) / 60, project.GetAttributeValue<double>("sensei_efforttotal"), 3);
            // sensei_lastsyncdate must lie within one minute of now.
            Assert.True(DateTime.UtcNow - project.GetAttributeValue<DateTime>("sensei_lastsyncdate") < TimeSpan.FromMinutes(1));
            // Exactly one document row belongs to the project.
            Assert.Single(linked.Rows("sensei_document", d => d.GetAttributeValue<EntityReference>("sensei_project")?.Id == linked.ProjectId));

            var edited = planTasks[5];
            // Text29 holds the hash from the last publish, and the rename must change it.
            var publishedHash = edited.Text29;
            edited.Name += " (revised)";
            var modified = rows.ToDictionary(r => r.Id, r => r.GetAttributeValue<DateTime>("modifiedon"));
            // The pause keeps a rewritten row's modifiedon from matching the recorded value.
            System.Threading.Thread.Sleep(20);
            linked.Publish();

            var after = linked.Tasks();
            Assert.Equal(edited.Name, after.Single(r => r.Id.ToString() == edited.Text30).GetAttributeValue<string>("sensei_name"));
            Assert.NotEqual(publishedHash, edited.Text29);
            var changed = after.Where(r => r.GetAttributeValue<DateTime>("modifiedon") != modified[r.Id]).Select(r => r.Id.ToString());
            Assert.Equal(hashDelta ? new[] { edited.Text30 } : after.Select(r => r.Id.ToString()), changed);
            // Republishing leaves the number of assignments unchanged.
            Assert.Equal(assignments.Length, linked.Rows("sensei_resourceassignment", e => after.Any(r => r.Id == e.GetAttributeValue<EntityReference>("sensei_task")?.Id)).Length);

            var deleted = planTasks[4];
            // Removing the task from AllTasks takes it out of the plan, and the local list is kept
            // in step for the comparisons below.
            plan.AllTasks.Remove((Veltebex.ProjectHost.HostTask)deleted);
            planTasks.Remove(deleted);
            linked.Publish();

            // Reassigning rows also changes what Row and OfPlan search, because both capture the
            // variable.
            rows = linked.Tasks();
            Assert.Equal(planTasks.Select(t => t.Name), planTasks.Select(t => Row(t).GetAttributeValue<string>("sensei_name")));
            Assert.Equal(planTasks.Count, rows.Length);
            Assert.Equal(planTasks.Sum(t => t.Assignments.Count), linked.Rows("sensei_resourceassignment", OfPlan).Length);
            Assert.Equal(planTasks.Sum(t => t.PredecessorTasks.Cast<object>().Count()), linked.Rows("sensei_taskdependency", OfPlan).Length);
        });
    }
}
