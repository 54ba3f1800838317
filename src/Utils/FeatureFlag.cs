using Veltebex.AddIn.Services;
using System;

namespace Veltebex.AddIn.Utils
{
    /// <summary>
    ///     Class for feature flagging, mainly to maintain backwards compatibility
    /// </summary>
    /// Can be left here as it'll be useful for subsequent features
    public static class FeatureFlag
    {
        /// <summary>
        /// This must parse as a System.Version, and it is compared component by component as
        /// numbers.
        /// </summary>
        public const string DELTA_HASH_FEATURE = "2024.08.06.2";

        public static bool TestFeature(string featureVersion)
        {
            //If the version are the same, tell the consumer that the feature can be used
            //If the feature version is bellow the current version, tell the consumer that the feature can be used

            var currentVersion = DataCache.Instance.VeltebexVersion;

            var value = CompareVersions(featureVersion, currentVersion);

            // Returns true when the feature version is at or below the current version. For
            // example, 2.9 against 2.10 is true, because 9 is less than 10.
            return value <= 0;
        }

        private static int CompareVersions(string myVersion, string theirVersion)
        {
            // new Version throws if either string is null, has fewer than two components, or has a
            // non-numeric part.
            var myParsedVersion = new Version(myVersion);
            var theirParsedVersion = new Version(theirVersion);

            return myParsedVersion.CompareTo(theirParsedVersion);
        }
    }
}
