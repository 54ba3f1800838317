/*
 * Declares one synchronous upload call that takes no arguments and returns nothing.
 */
namespace Veltebex.AddIn.Interfaces
{
    public interface IProjectUploadService
    {
        void UploadProjectFile();
    }
}
