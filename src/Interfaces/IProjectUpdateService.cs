/*
 * Declares two async, argument-free updates to the connected project's remote record.
 */
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    public interface IProjectUpdateService
    {
        Task UpdateLastSyncDate();
        Task UpdateProjectDetails();
    }
}
