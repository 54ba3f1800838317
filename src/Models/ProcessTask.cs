/*
 * Holds an operation, a numeric id, a status and a name for a processing step.
 */
namespace Veltebex.AddIn.Models
{
    public class ProcessTask : System.ICloneable
    {
        public ProcessTaskOperation Operation { get; set; }
        public int Id { get; set; }

        public string Status { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Returns a new instance with each of the four properties copied over.
        /// </summary>
        public object Clone()
        {
            return new ProcessTask
            {
                Id = this.Id,
                Status = this.Status,
                Name = this.Name,
                Operation = this.Operation
            };
        }
    }
}
