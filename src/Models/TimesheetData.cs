/*
 * Hours booked on a date. Sorting uses only Date, so two entries that compare as 0 may still
 * differ in Hours and not be Equal. Null sorts first.
 */
using System;

namespace Veltebex.AddIn.Models
{
    public class TimesheetData : IComparable<TimesheetData>, IEquatable<TimesheetData>
    {
        public DateTime Date { get; set; }
        public decimal Hours { get; set; }

        public int CompareTo(TimesheetData other) => other == null ? 1 : Date.CompareTo(other.Date);

        public bool Equals(TimesheetData other) => other != null && Date == other.Date && Hours == other.Hours;

        public override bool Equals(object obj) => Equals(obj as TimesheetData);

        public override int GetHashCode() => Date.GetHashCode() ^ Hours.GetHashCode();
    }
}
