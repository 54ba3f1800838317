/*
 * Compares approved Veltebex timesheets with the plan's actual work and lets the user import the
 * differing lines. The constructor wires the view's events to private handlers; form load runs
 * LoadTimesheets, which stores the service's comparison in _result and builds a tree of all
 * periods, then periods, then resources. Selecting or checking a node lists that node's lines
 * through LinesOf and DisplayLines. Apply gathers the lines of checked resource nodes, hands them
 * with _result to the service, then compares again. The closing handler reads _importing and
 * cancels _tokenSource, which a pending comparison observes.
 */
using Veltebex.AddIn.Components.Forms;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Veltebex.AddIn.Presenters
{
    /// <summary>
    /// Represents the presenter for the timesheet actuals import.
    /// Compares the approved Veltebex timesheets with the plan's actual work, shows the differing lines by period and
    /// resource, and imports the lines of the checked resources into the plan.
    /// </summary>
    public class TimesheetActualsImportPresenter
    {
        private readonly ITimesheetView _view;
        private readonly ITimesheetService _service;
        /// <summary>
        /// Progress&lt;T&gt; runs its callback through the synchronization context current at
        /// construction, so when the presenter is built on the UI thread the view's progress bar is
        /// updated there.
        /// </summary>
        private readonly IProgress<LoadingInput> _progressBarUpdate;
        /// <summary>
        /// One source serves the presenter's whole life; once cancelled at closing it stays
        /// cancelled.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource;
        /// <summary>
        /// Holds the latest comparison; LinesOf and DisplayLines filter it and Apply passes it back
        /// to the service, so it is replaced on every reload.
        /// </summary>
        private TimesheetComparisonResult _result;
        /// <summary>
        /// True only while the import is awaited in OnClick_ApplyButton; the closing handler uses
        /// it to decide whether to ask before closing.
        /// </summary>
        private bool _importing;

        public TimesheetActualsImportPresenter(ITimesheetView view, ITimesheetService service)
        {
            _view = view;
            _service = service;
            // LoadTimesheets reports (false, empty) at its end so the view hides the bar after a
            // successful comparison.
            _progressBarUpdate = new Progress<LoadingInput>(value => _view.ToggleProgressBarState(value));
            _tokenSource = new CancellationTokenSource();

            _view.OnLoad_TimesheetActualsImportForm += OnLoad_TimesheetActualsImportForm;
            _view.OnAfterSelect_TreeView += OnAfterSelect_TreeView;
            _view.OnAfterCheck_TreeView += OnAfterCheck_TreeView;
            _view.OnClick_ApplyButton += OnClick_ApplyButton;
            _view.OnClick_CloseButton += OnClick_CloseButton;
            _view.OnFormClosing_FormClosing += OnFormClosing_FormClosing;
        }

        /// <summary>
        /// Compares the approved timesheets with the plan's actual work and shows the periods and their resources.
        /// </summary>
        private async Task LoadTimesheets()
        {
            try
            {
                // Apply stays disabled while _result and the tree are being replaced, and is
                // re-enabled only at the end of a successful load.
                _view.Button_Apply.Enabled = false;
                var activeProject = Globals.VeltebexAddIn.Application.ActiveProject;
                _result = await _service.ProcessTimesheets(activeProject, Globals.VeltebexAddIn.GetProjectController(activeProject), _progressBarUpdate, _tokenSource.Token);
                // If closing cancelled the token but the service returned normally, the method
                // stops here before touching a tree that may be closing.
                if (_tokenSource.IsCancellationRequested) return;

                var tree = _view.TreeView_Periods;
                tree.BeginUpdate();
                tree.Nodes.Clear();
                // The Tag carries the node kind that LinesOf switches on; AllPeriods falls to its
                // default case, which yields every line.
                var root = tree.Nodes.Add(TreeViewOption.AllPeriods.ToString(), "All periods");
                root.Tag = TreeViewOption.AllPeriods;
                // Lines are grouped by PeriodId and the groups ordered by the earliest Date in the
                // Remote entry found under the group's first line's Key, so periods appear
                // chronologically.
                foreach (var period in _result.ListItems.Values.GroupBy(item => item.PeriodId).OrderBy(group => _result.Remote[group.First().Key].TimesheetData.Min(data => data.Date)))
                {
                    // The node's Name is the PeriodId, which LinesOf matches; its text is the
                    // period's display value.
                    var periodNode = root.Nodes.Add(period.Key, period.First().Period);
                    periodNode.Tag = TreeViewOption.Period;
                    // Resource nodes are keyed by BookableResourceId under their period, so one
                    // resource booked in two periods yields two separate nodes.
                    foreach (var resource in period.GroupBy(item => item.BookableResourceId))
                    {
                        periodNode.Nodes.Add(resource.Key, resource.First().BookableResourceName).Tag = TreeViewOption.Resource;
                    }
                }
                root.Checked = true;
                root.ExpandAll();
                tree.EndUpdate();
                // Selected after EndUpdate so the list is filled from the finished tree.
                tree.SelectedNode = root;

                // Error rows alone never enable Apply; it needs at least one differing line.
                _view.Button_Apply.Enabled = _result.ListItems.Count > 0;
                _progressBarUpdate.Report(new LoadingInput(false, string.Empty));
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation comes from closing the form, so it is only logged, not shown.
                ApplicationInsights.TrackException(GetType().Name, "OnLoad - Cancelled By User", ex);
            }
            catch (Exception ex)
            {
                // Any other failure is shown and the form closed, since nothing usable was loaded.
                ExceptionHandlerService.HandleException(ex, GetType().Name, "OnLoad", true, true, "");
                _view.CloseForm();
            }
        }

        /// <summary>
        /// The differing lines under a node of the tree: all of them, a period's, or a resource's within a period.
        /// </summary>
        private IEnumerable<TimesheetListItem> LinesOf(TreeNode node)
        {
            // Every node built in LoadTimesheets carries a TreeViewOption Tag, which this unboxing
            // relies on.
            switch ((TreeViewOption)node.Tag)
            {
                case TreeViewOption.Period:
                    return _result.ListItems.Values.Where(item => item.PeriodId == node.Name);
                case TreeViewOption.Resource:
                    // Resource ids repeat across periods, so the period comes from the parent
                    // node's Name.
                    return _result.ListItems.Values.Where(item => item.PeriodId == node.Parent.Name && item.BookableResourceId == node.Name);
                default:
                    return _result.ListItems.Values;
            }
        }

        /// <summary>
        /// Lists the node's differing lines, overruns marked, followed by the lines the plan has no task or resource for.
        /// </summary>
        private void DisplayLines(TreeNode node)
        {
            var list = _view.ListView_Timesheets;
            list.BeginUpdate();
            list.Items.Clear();
            list.Groups.Clear();
            // Each refresh builds a fresh ImageList, so the previous one is disposed rather than
            // left behind.
            list.SmallImageList?.Dispose();
            list.SmallImageList = new ImageList();
            // The error icon is stored under its resource name, which error rows use as their
            // image key.
            list.SmallImageList.Images.Add(nameof(Veltebex.Properties.Resources.Error), Veltebex.Properties.Resources.Error);
            var changes = list.Groups.Add("Changes", "Changes");
            var errors = list.Groups.Add("Errors", "Errors");

            foreach (var line in LinesOf(node))
            {
                // Each line's delta icon is stored under the line's Key, the same key its
                // ListViewItem names as its image.
                list.SmallImageList.Images.Add(line.Key, line.CompletedDeltaIcon);
                // Columns: task, resource, total, completed, delta, remaining, period, overrun.
                // "0.##" prints up to two decimals (8 gives "8", 7.5 gives "7.5"); the delta
                // format adds a sign, so 1.25 gives "+1.25", -0.5 gives "-0.5" and 0 gives "0".
                var item = new ListViewItem(new[] { line.TaskName, line.BookableResourceName, line.Total.ToString("0.##"), line.Completed.ToString("0.##"), line.CompletedDelta.ToString("+0.##;-0.##;0"), line.Remaining.ToString("0.##"), line.Period, line.Overrun ? "Overrun" : string.Empty }, line.Key, changes) { Tag = line };
                if (line.Overrun)
                {
                    item.BackColor = Constants.ListItemNoMatch_BackColor;
                    item.ForeColor = Constants.ListItemNoMatch_ForeColor;
                }
                list.Items.Add(item);
            }
            // Error rows are added for every node, without the node filter LinesOf applies to
            // changes.
            foreach (var error in _result.Errors)
            {
                // Error rows leave the delta column blank and put the error text where changes
                // show "Overrun".
                list.Items.Add(new ListViewItem(new[] { error.TaskName, error.BookableResourceName, error.Total.ToString("0.##"), error.Completed.ToString("0.##"), string.Empty, error.Remaining.ToString("0.##"), error.Period, error.ErrorText }, nameof(Veltebex.Properties.Resources.Error), errors) { Tag = error });
            }
            list.EndUpdate();
        }

        #region Event Handler(s)

        /// <summary>
        /// Exceptions inside LoadTimesheets are caught there, so this async void handler does not
        /// let them escape.
        /// </summary>
        private async void OnLoad_TimesheetActualsImportForm()
        {
            await LoadTimesheets();
        }

        private void OnAfterSelect_TreeView(object sender, TreeViewEventArgs e)
        {
            DisplayLines(e.Node);
        }

        private void OnAfterCheck_TreeView(object sender, TreeViewEventArgs e)
        {
            // Re-selecting the already selected node raises no AfterSelect, so the list is
            // refreshed directly; otherwise changing the selection refreshes it through the select
            // handler.
            if (_view.TreeView_Periods.SelectedNode == e.Node)
                DisplayLines(e.Node);
            else
                _view.TreeView_Periods.SelectedNode = e.Node;
        }

        /// <summary>
        /// Imports the lines of the checked resources into the plan's actual work, then compares again.
        /// </summary>
        private async void OnClick_ApplyButton(object sender, EventArgs e)
        {
            // Only resource-level nodes count: the check state of the root and period nodes is
            // ignored, and each checked resource contributes the lines LinesOf gives for it.
            var lines = _view.TreeView_Periods.Nodes[0].Nodes.Cast<TreeNode>()
                .SelectMany(period => period.Nodes.Cast<TreeNode>())
                .Where(resource => resource.Checked)
                .SelectMany(LinesOf)
                .ToList();
            if (lines.Count == 0) return;

            // Set before the await so a close attempt during the import is asked about.
            _importing = true;
            _view.Button_Apply.Enabled = false;
            try
            {
                await _service.UpdateLocalTimesheetData(lines, _result, _progressBarUpdate);
            }
            catch (Exception ex)
            {
                // If the user closed the form during the import, the failure is not shown on a
                // disposed form.
                if (!_view.Form_Timesheet.IsDisposed)
                    ExceptionHandlerService.HandleException(ex, GetType().Name, "OnClick-Apply", true, true, "");
            }
            // Cleared whether the import succeeded or failed.
            _importing = false;

            // Comparing again picks up the imported actuals and resets Apply from the new line
            // count.
            if (!_view.Form_Timesheet.IsDisposed)
                await LoadTimesheets();
        }

        private void OnClick_CloseButton()
        {
            _view.CloseForm();
        }

        /// <summary>
        /// While an import runs, asks before closing; otherwise stops any comparison still loading.
        /// </summary>
        private void OnFormClosing_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A Windows shutdown never prompts; answering No cancels the close and leaves the
            // token uncancelled.
            if (_importing && e.CloseReason != CloseReason.WindowsShutDown &&
                MessageBox.Show("Actuals are still being imported into the plan. Close anyway?", Veltebex.Properties.Resources.TimesheetService_Import, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            {
                e.Cancel = true;
                return;
            }
            // Only the comparison takes this token; the import call receives none.
            _tokenSource.Cancel();
        }

        #endregion
    }
}
