/*
 * Gives the manifest's JSON its shape: a root with a GA section holding three version strings,
 * which are matched to JSON keys by property name.
 */
using System.Runtime.Remoting.Messaging;

namespace Veltebex.AddIn.Manifest
{
    public class ReleaseInfo
    {
        public string LatestRelease { get; set; }
        public string MinimumVersion { get; set; }
        public string MiniumumVeltebexVersion { get; set; }
    }
    public class RootObject
    {
        public ReleaseInfo GA { get; set; }
    }
}
