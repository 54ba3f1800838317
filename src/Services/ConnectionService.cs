using Microsoft.Office.Interop.MSProject;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using Veltebex.AddIn.Interfaces;

namespace Veltebex.AddIn.Services
{
    public class ConnectionService
    {
        public ConnectionService(Interfaces.IEnvironmentService environmentService, IProgressService progressService = null, bool headless = false)
        {
        }

        public Task Link(Project activeProject) => Task.CompletedTask;

        public void LinkUnlink()
        {
        }
    }
}
