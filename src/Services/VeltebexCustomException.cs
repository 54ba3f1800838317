using System;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// An exception whose Message is the name of the resource that holds the message box to show for it.
    /// </summary>
    public class VeltebexCustomException : Exception
    {
        public VeltebexCustomException(string resourceName) : base(resourceName)
        {
        }

        public VeltebexCustomException(string resourceName, Exception innerException) : base(resourceName, innerException)
        {
        }
    }
}
