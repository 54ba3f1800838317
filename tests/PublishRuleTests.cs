/*
 * Checks the publish pipeline's parts against a linked plan. It covers how ProgressService turns a
 * step's percentage into the overall bar, and how PublishSetupService builds entities for tasks,
 * assignments and predecessor links. It also covers how custom field mapping clears empty values
 * and how custom field lookup depends on the field type. The last test shows how
 * EntityDelta.GenerateTasks picks create, update, delete or no-op for each task. Reports<T>
 * records every progress report, so tests can assert on the sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xrm.Sdk;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using Xunit;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Veltebex.AddIn.Tests
{
    public class PublishRuleTests
    {
        /// <summary>
        /// Records reports synchronously, unlike Progress&lt;T&gt;, so assertions see them right
        /// after each call. ProcessTask values are cloned so that later changes to a reported
        /// object cannot alter earlier entries.
        /// </summary>
        sealed class Reports<T> : IProgress<T>
        {
            public readonly List<T> Items = new List<T>();
            public void Report(T value) => Items.Add(value is ProcessTask t ? (T)t.Clone() : value);
        }

        /// <summary>
        /// Registers each id as an Add task, in the order given; that order is the order of the
        /// steps.
        /// </summary>
        static ProgressService Progress(Reports<ProgressInput> step, Reports<ProcessTask> tasks, Reports<int> overall, params int[] ids)
        {
            var progress = new ProgressService(step, tasks, overall);
            progress.UpdateTaskDictionary(ids.ToDictionary(id => id, id => new ProcessTask { Id = id, Operation = ProcessTaskOperation.Add }));
            return progress;
        }

        [Fact]
        public void StepProgressMovesTheStepBarAndTheOverallBarByTheStepsPlace() => Ui.Run(() =>
        {
            var (step, tasks, overall) = (new Reports<ProgressInput>(), new Reports<ProcessTask>(), new Reports<int>());
            var progress = Progress(step, tasks, overall, 1002, 1011, 1003, 1008);
            // SetupTasks reports every registered task as an Add, in registration order.
            progress.SetupTasks();
            Assert.Equal(new[] { 1002, 1011, 1003, 1008 }, tasks.Items.Where(t => t.Operation == ProcessTaskOperation.Add).Select(t => t.Id));

            // Starting a step reports it as an Update with the given status and resets the step
            // bar to 0.
            var running = progress.InitialiseProcessTask(1003, "Processing");
            Assert.Equal((ProcessTaskOperation.Update, "Processing", 0), (tasks.Items.Last().Operation, tasks.Items.Last().Status, step.Items.Last().Value));
            progress.UpdateProgressBars(running, "Tasks - 1/2", running.Status, 50);
            // In the order 1002, 1011, 1003, 1008, step 1003 is third of four. The two steps
            // before it give 50, and half of its quarter adds 12.5, so 62.5 is reported as 62.
            Assert.Equal((50, 62), (step.Items.Last().Value, overall.Items.Last()));

            // Completing the earlier step 1011 leaves the overall bar at 62; it is not moved back.
            progress.UpdateProgressBars(progress.InitialiseProcessTask(1011, "Processing"), "Deltas", "Done", 100);
            Assert.Equal(62, overall.Items.Last());
            // The final argument marks the last step, which takes the overall bar to 100.
            progress.UpdateProgressBars(progress.InitialiseProcessTask(1008, "Processing"), "Upload", "Done", 100, true);
            Assert.Equal(100, overall.Items.Last());
            // An id that was never registered throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => progress.InitialiseProcessTask(1005, "Processing"));
        });

        [Fact]
        public void TasksAssignmentsAndLinksAreSetUpFromThePlanAndTheResourceMappings() => Ui.Run(async () =>
        {
            var linked = new LinkedPlan();
            var dv = linked.Controller.DataverseService;
            var config = await new BusinessValidationService(dv).GetProjectDesktopConfig();
            var custom = new CustomMappingService(CustomMappingService.GenerateEntityMetadataDict(new PublishService(dv, linked.Controller.ProjectId)));
            // The two dictionaries start empty, and the literal external id is copied into each
            // task row's sensei_externalprojectid.
            var setup = new PublishSetupService(dv, custom, new Dictionary<int, Entity>(), new Dictionary<string, Entity>(), config, "external-id", 0);
            var build = linked.Plan.Tasks["Build"];
            var visualDesign = linked.Plan.Tasks["Visual design"];

            // The Build row holds the name, duration 30 and effort 360 as decimals, and the task's
            // ID as its index. References are reduced to their ids for the comparison.
            var task = setup.SetupTask(build, linked.ProjectId, linked.Plan);
            Assert.Equal(new object[] { "Build", 30m, 360m, build.ID, linked.ProjectId, "external-id" },
                new[] { "sensei_name", "sensei_duration", "sensei_effort", "sensei_index", "sensei_project", "sensei_externalprojectid" }
                    .Select(a => task[a] is EntityReference r ? r.Id : task[a]));

            // Item1 of the loaded tuple holds the mappings already stored in the environment.
            var mappings = (await new ResourceMappingService(dv).LoadRemoteResourceMappings()).Item1.ResourceMappings;
            var half = build.Assignments[2];
            // Units become a percentage, the assignment's own Guid becomes its external id, and
            // the resource reference comes from the mapping for the assignment's resource.
            var assignment = setup.SetupResourceAssignment(half, mappings);
            Assert.Equal((50m, half.Guid), (assignment["sensei_unit"], assignment["sensei_externalassignmentid"]));
            Assert.Equal(mappings.Single(m => m.LocalResourceGuid == half.ResourceGuid).RemoteResourceGuid, assignment.GetAttributeValue<EntityReference>("sensei_resource").Id.ToString());
            // Without a mapping for that resource, no entity is built.
            Assert.Null(setup.SetupResourceAssignment(half, mappings.Where(m => m.LocalResourceGuid != half.ResourceGuid)));

            // The predecessor's UniqueID goes into sensei_task and the successor's into
            // sensei_taskdependency.
            var link = setup.SetupTaskDependency(visualDesign, build.UniqueID, build, linked.Plan.Project);
            Assert.Equal((build.UniqueID, visualDesign.UniqueID, 955000002), ((int)link["sensei_task"], (int)link["sensei_taskdependency"], link.GetAttributeValue<OptionSetValue>("sensei_type").Value));
            // A project name other than the plan's yields null.
            Assert.Null(setup.SetupTaskDependency(visualDesign, build.UniqueID, build, "Another plan"));
        });

        [Fact]
        public void CustomFieldsWithoutAValueClearTheirMultiLineAndChoiceColumns() => Ui.Run(() =>
        {
            var linked = new LinkedPlan();
            var custom = new CustomMappingService(CustomMappingService.GenerateEntityMetadataDict(new PublishService(linked.Controller.DataverseService, linked.Controller.ProjectId)));
            // Maps a task field to a sensei_task column.
            FieldMapping Mapping(string field, string column) => new FieldMapping { ProjectDesktopField = field, Entity = "sensei_task", VeltebexField = column };
            var config = new ProjectDesktopConfigSetting { CustomFieldMapping = new[] { Mapping("Text27", "sensei_notes"), Mapping("Text28", "sensei_priority"), Mapping("Text29", "sensei_tags") } };
            var build = linked.Plan.Tasks["Build"];
            // All three mapped fields are emptied.
            build.Text27 = build.Text28 = build.Text29 = null;

            // The entity starts with a priority choice, so the test shows that an existing value
            // is cleared.
            var task = custom.MapCustomFields(build, new Entity("sensei_task") { ["sensei_priority"] = new OptionSetValue(3) }, linked.Plan, config);

            // An empty text field sets null and an empty choice sets null, while the multi-select
            // column gets an empty collection rather than null. None of this counts as a publish
            // error.
            Assert.Equal((null, null, 0), (task["sensei_notes"], task["sensei_priority"], ((OptionSetValueCollection)task["sensei_tags"]).Count));
            Assert.Empty(custom.PublishErrors);
        });

        [Fact]
        public void CustomFieldLookupAnswersForTheFieldTypeAskedFor() => Ui.Run(() =>
        {
            var app = TestPlans.OpenSample().Application;
            // A random name keeps the renamed field unique among the application's names.
            string name = "Stage " + Guid.NewGuid().ToString("N");
            app.CustomFieldRename(MSProject.PjCustomField.pjCustomTaskText5, name);

            // The field type limits the lookup: a task field's name is not found as a resource
            // field, and the key returned is the PjCustomField member name.
            Assert.False(CustomFields.DoesCustomFieldExist(name, CustomFieldType.Resource, out _));
            Assert.True(CustomFields.DoesCustomFieldExist(name, CustomFieldType.Task, out string key));
            Assert.Equal("pjCustomTaskText5", key);
            // The lookup follows a rename.
            app.CustomFieldRename(MSProject.PjCustomField.pjCustomTaskText5, name + " renamed");
            Assert.True(CustomFields.DoesCustomFieldExist(name + " renamed", CustomFieldType.Task, out _));
        });

        [Fact]
        public void TaskDeltasCreateUpdateSkipAndDeleteByRowIdHashAndParent() => Ui.Run(() =>
        {
            var linked = new LinkedPlan();
            var fields = new[] { "sensei_name" };
            var plan = linked.Plan.Tasks;
            Entity Local(string name) => new Entity("sensei_task") { ["sensei_name"] = name };
            // Builds a remote row whose hash comes from hashOf and whose parent reference uses the
            // parent's Text30, so the parent's remote row must be built first.
            Entity Remote(MSProject.Task task, Entity hashOf, MSProject.Task parent = null)
            {
                // A new id is written into the task's Text30, tying the local task to the remote
                // row.
                task.Text30 = Guid.NewGuid().ToString();
                return new Entity("sensei_task", new Guid(task.Text30))
                {
                    ["sensei_hash"] = HashLib.Hash(hashOf, 0, fields),
                    ["sensei_parenttask"] = parent == null ? null : new EntityReference("sensei_task", new Guid(parent.Text30)),
                };
            }
            // Local rows are keyed by task ID.
            var local = new[] { 1, 2, 3, 4, 10 }.ToDictionary(i => i, i => Local(plan[i].Name));
            // Tasks 1 and 2 keep their hashes and become no-ops, while task 3 keeps its hash but
            // has no parent and is updated. Task 10 was hashed from an older name and is updated,
            // and task 4 has no remote row and is created. The extra row matches no task, is
            // deleted and sorts first.
            var remote = new EntityCollection(new List<Entity>
            {
                Remote(plan[1], local[1]), Remote(plan[2], local[2], plan[1]), Remote(plan[3], local[3]), Remote(plan[10], Local("Hypercare, before")),
                new Entity("sensei_task", Guid.NewGuid()),
            });

            // The progress service knows only step 1011.
            var deltas = EntityDelta.GenerateTasks(linked.Controller.OrgService, Progress(new Reports<ProgressInput>(), new Reports<ProcessTask>(), new Reports<int>(), 1011), local, remote, fields.ToList());

            Assert.Equal(new[] { DataverseRequestType.Delete, DataverseRequestType.NoOp, DataverseRequestType.NoOp, DataverseRequestType.Update, DataverseRequestType.Create, DataverseRequestType.Update },
                deltas.OrderBy(d => d.MMPId).Select(d => d.RequestType).ToArray());
            // Hashing without a field list gives the same value as hashing with an empty one.
            Assert.Equal(HashLib.Hash(local[1], HashLib.TASK_TYPE, new string[0]), HashLib.Hash(local[1], HashLib.TASK_TYPE));
        });
    }
}
