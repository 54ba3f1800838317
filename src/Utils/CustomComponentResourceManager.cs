/*
 * Component resource manager that looks up resources under a given base name instead of the type's
 * name.
 */
using System.ComponentModel;

namespace Veltebex.AddIn.Utils
{
    internal class CustomComponentResourceManager : ComponentResourceManager
    {
        public CustomComponentResourceManager(System.Type type, string resourceName) : base(type)
        {
            base.BaseNameField = resourceName;
        }
    }
}
