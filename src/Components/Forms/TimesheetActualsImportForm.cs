using System.Windows.Forms;
using Veltebex.AddIn.Services;

namespace Veltebex.AddIn.Components.Forms
{
    public partial class TimesheetActualsImportForm : Form
    {
        public TimesheetActualsImportForm(ITimesheetService timesheetService)
        {
        }
    }
}
