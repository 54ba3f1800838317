// Stand-in for Microsoft Project's window: the add-in's ribbon as a strip of buttons, a selector of the open plans,
// and read-only grids of the active plan's tasks, resources, assignments and document properties.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace Veltebex.ProjectHost
{
    public partial class HostForm : Form
    {
        private readonly ProjectHost host;
        private readonly Dictionary<string, DataGridView> grids = new Dictionary<string, DataGridView>();

        public HostForm(ProjectHost host)
        {
            InitializeComponent();
            this.host = host;
            // Only buttons placed directly in a group get a button here. Any other ribbon item,
            // and any button inside a menu or other container, is not shown, unlike Project's
            // ribbon, which shows all of them.
            foreach (var ribbonButton in host.Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonButton>())
            {
                var button = new Button { AutoSize = true, Height = 40, Tag = ribbonButton };
                button.Click += (s, e) => { ribbonButton.PerformClick(); ShowPlan(); };
                ribbonButton.Changed += (s, e) => { if (InvokeRequired) BeginInvoke((Action)(() => ShowButton(button))); else ShowButton(button); };
                ShowButton(button);
                PanelRibbon.Controls.Add(button);
            }
            foreach (string name in new[] { "Tasks", "Resources", "Assignments", "Document properties" })
            {
                var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
                var page = new TabPage(name);
                page.Controls.Add(grid);
                TabControlPlan.TabPages.Add(page);
                grids[name] = grid;
            }
            ComboBoxPlans.DisplayMember = nameof(HostProject.Name);
            ComboBoxPlans.Items.AddRange(host.Application.Projects.ToArray());
            ComboBoxPlans.SelectedItem = host.Application.Active;
            ShowPlan();
        }

        private void ShowButton(Button button)
        {
            var ribbonButton = (RibbonButton)button.Tag;
            button.Text = ribbonButton.Label;
            button.Enabled = ribbonButton.Enabled;
            ToolTipRibbon.SetToolTip(button, ribbonButton.SuperTip);
        }

        private void ComboBoxPlans_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ComboBoxPlans.SelectedItem is HostProject project && project != host.Application.Active)
            {
                host.Activate(project);
                ShowPlan();
            }
        }

        // Columns are sized when their grid is shown (a hidden grid has no room to size them under Mono).
        private void TabControlPlan_SelectedIndexChanged(object sender, EventArgs e)
        {
            ((DataGridView)TabControlPlan.SelectedTab.Controls[0]).AutoResizeColumns();
        }

        private void ShowPlan()
        {
            var plan = host.Application.Active;
            Text = $"{plan.Name} - Microsoft Project (stand-in)";
            double hours(object minutes) => Convert.ToDouble(minutes) / 60;

            grids["Tasks"].DataSource = Table(new[] { "ID", "Unique ID", "Name", "Start", "Finish", "Duration (days)", "Work (h)", "Actual work (h)", "% Complete", "Predecessors", "Milestone", "Summary", "Text27", "Text28", "Text29", "Text30", "Date10" },
                plan.AllTasks.Select(t => new object[] { t.ID, t.UniqueID, new string(' ', 4 * (t.OutlineLevel - 1)) + t.Name, t.Start, t.Finish, t.Duration / (60 * plan.HoursPerDay), hours(t.Work), hours(t.ActualWork), t.PercentComplete,
                    string.Join(",", ((HostTasks)t.PredecessorTasks).List.Select(p => p.ID)), t.Milestone, t.Summary, t.Text27, t.Text28, t.Text29, t.Text30, t.Date10 }));

            grids["Resources"].DataSource = Table(new[] { "ID", "Unique ID", "Name", "E-mail", "Type", "Text1", "Text2", "Text29", "Text30", "Cost1", "Cost2", "Standard rate", "Rates (table A)", "Base calendar", "Calendar exceptions", "Actual work (h)", "Generic", "Inactive" },
                plan.AllResources.Select((r, i) => new object[] { i + 1, r.UniqueID, r.Name, r.EMailAddress, r.Type, r.Text1, r.Text2, r.Text29, r.Text30, r.Cost1, r.Cost2, r.StandardRate,
                    string.Join("; ", ((HostCostRateTable)r.CostRateTables["A"]).Rates.List.Select(p => $"{(p.Date?.ToString("d") ?? "-")}: {p.StandardRate}")),
                    r.BaseCalendar, string.Join("; ", r.Calendar.Exceptions.Cast<HostException>().Select(x => $"{x.Name} {x.Start:d}-{x.Finish:d}")), hours(r.ActualWork), r.EnterpriseGeneric, r.EnterpriseInactive }));

            grids["Assignments"].DataSource = Table(new[] { "Task", "Resource", "Units", "Work (h)", "Actual work (h)", "Actual work by day (h)", "Guid" },
                plan.AllTasks.SelectMany(t => ((HostAssignments)t.Assignments).List).Select(a => new object[] { a.Task.Name, a.ResourceName, a.Units, hours(a.Work), hours(a.ActualWork),
                    string.Join(", ", a.ActualByDay.Select(d => $"{d.Key:d} {d.Value / 60}")), a.Guid }));

            grids["Document properties"].DataSource = Table(new[] { "Name", "Value" },
                ((HostDocumentProperties)plan.CustomDocumentProperties).List.Select(p => new object[] { p.Name, p.Value }));
            TabControlPlan_SelectedIndexChanged(this, EventArgs.Empty);
        }

        private static DataTable Table(string[] columns, IEnumerable<object[]> rows)
        {
            var table = new DataTable();
            foreach (string column in columns) table.Columns.Add(column);
            foreach (var row in rows) table.Rows.Add(row.Select(v => v is DateTime d ? d.ToString("g") : v).ToArray());
            return table;
        }
    }
}
