/*
 * Groups string-keyed dictionaries of local, remote and summary timesheets with list items and
 * errors. The first three are marked IgnoreDataMember, so data contract serialization carries only
 * ListItems and Errors.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Veltebex.AddIn.Models
{
    public class TimesheetComparisonResult
    {
        [IgnoreDataMember]
        public Dictionary<string, TimesheetLocal> Local { get; set; }
        [IgnoreDataMember]
        public Dictionary<string, TimesheetRemote> Remote { get; set; }
        [IgnoreDataMember]
        public Dictionary<string, TimesheetSummaryRemote> SummaryRemote { get; set; }
        public Dictionary<string, TimesheetListItem> ListItems { get; set; }
        public List<TimesheetError> Errors { get; set; }
    }
}
