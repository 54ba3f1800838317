/*
 * Value and maximum for a progress bar; the maximum defaults to 100.
 */
namespace Veltebex.AddIn.Models
{
    public class ProgressInput
    {
        public int Value { get; set; }
        public int Max { get; set; } = 100;

        public ProgressInput(int value)
        {
            Value = value;
        }
    }
}
