/*
 * Carries a loading indicator's visibility, message text and completion flag.
 */
namespace Veltebex.AddIn.Models
{
    public class LoadingInput
    {
        public bool Visible { get; set; }
        public string Message { get; set; }
        public bool Completed { get; set; }

        public LoadingInput(bool visible, string message)
        {
            this.Visible = visible;
            this.Message = message;
        }
        /// <summary>
        /// Chains to the two-argument constructor, which leaves Completed false, then sets it.
        /// </summary>
        public LoadingInput(bool visible,string message, bool completed):this(visible,message)
        { 
            this.Completed = completed;
        }
    }
}
