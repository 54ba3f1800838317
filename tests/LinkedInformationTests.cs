/*
 * Checks what the linked-information form shows. For a plan linked through LinkedPlan, each value
 * label holds the project's, environment's or user's details, and GetProjectRecordUrl builds the
 * record link with an optional tab. For the unlinked sample, the form shows its not-linked label
 * instead of the project name.
 */
using System.Windows.Forms;
using Veltebex.AddIn.Components.Forms;
using Xunit;

namespace Veltebex.AddIn.Tests
{
    public class LinkedInformationTests
    {
        /// <summary>
        /// Looks up a control by its designer name; an unknown name returns null and the Text read
        /// then throws.
        /// </summary>
        static string Field(Form form, string name) => form.Controls[name].Text;

        [Fact]
        public void LinkedPlanShowsItsDetailsAndOpensItsRecord() => Ui.Run(() =>
        {
            var linked = new LinkedPlan(mapResources: false);
            var controller = linked.Controller;
            controller.ConnectedProjectName = "Office Relocation";
            // The form is read without being shown, so its labels are filled from the controller
            // when it is constructed; the name and the document properties are set before that.
            controller.UpdateProjectInfoDocuProps(controller);

            using (var form = new LinkedInformationForm(controller))
            {
                Assert.Equal("Office Relocation", Field(form, "LabelProjectNameValue"));
                Assert.Equal("Move the London office to the new building.", Field(form, "LabelDescriptionValue"));
                // Shows "Never" because this fixture has not published yet.
                Assert.Equal("Never", Field(form, "LabelLastSyncDateValue"));
                Assert.Equal("Contoso Projects", Field(form, "LabelEnvironmentNameValue"));
                Assert.Equal("2024.11.04.1", Field(form, "LabelVeltebexVersionValue"));
                Assert.Equal("megan@contoso.example", Field(form, "LabelCurrentUserValue"));
                Assert.Equal(controller.ProjectId, Field(form, "LabelProjectIdValue"));
            }

            string record = "main.aspx?pagetype=entityrecord&etn=sensei_project&id=" + linked.ProjectId;
            Assert.StartsWith("https://contoso-projects.crm4.dynamics.com/", controller.GetProjectRecordUrl());
            Assert.EndsWith(record, controller.GetProjectRecordUrl());
            // A tab name is appended as a tab query parameter after the record id; without one,
            // the URL ends at the id.
            Assert.EndsWith(record + "&tab=resourcerequests", controller.GetProjectRecordUrl("resourcerequests"));
            Assert.EndsWith(record + "&tab=finance", controller.GetProjectRecordUrl("finance"));
        });

        [Fact]
        public void UnlinkedPlanSaysSo() => Ui.Run(() =>
        {
            var host = TestPlans.OpenSample();
            using (var form = new LinkedInformationForm(host.AddIn.GetProjectController(host.Application.ActiveProject)))
            {
                // Shown before Visible is checked, because a control reports Visible as false
                // while its form is hidden.
                form.Show();
                Assert.True(form.Controls["LabelNotLinked"].Visible);
                Assert.False(form.Controls["LabelProjectNameValue"].Visible);
            }
        });
    }
}
