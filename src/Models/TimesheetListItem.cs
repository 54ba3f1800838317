/*
 * A timesheet row for display with a task total, a completed delta, and an icon image that is
 * excluded from serialization.
 */
using System.Drawing;
using System.Runtime.Serialization;

namespace Veltebex.AddIn.Models
{
    public class TimesheetListItem : TimesheetBase
    {
        public decimal TaskTotal { get; set; }
        public decimal CompletedDelta { get; set; }

        [IgnoreDataMember]
        public Image CompletedDeltaIcon { get; set; }
        public TimesheetListItem()
        {
        }
    }
}
