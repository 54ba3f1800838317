using System.Windows.Forms;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;

namespace Veltebex.AddIn.Components.Forms
{
    public partial class ProcessingForm : Form
    {
        public ProcessingForm(ITaskService taskService)
        {
        }

        public void ShowFailedMappings(Error<PublishError> errors)
        {
        }
    }
}
