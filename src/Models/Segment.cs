/*
 * Data contract for a segment with a start date kept as a string and an integer duration.
 */
using System.Runtime.Serialization;

namespace Veltebex.AddIn.Models
{
    [DataContractAttribute]
    public class Segment
    {
        [DataMember(Name = "StartDate")]
        public string StartDate;

        [DataMember(Name = "Duration")]
        public int Duration;
    }
}
