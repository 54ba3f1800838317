/*
 * Parses a JSON release manifest once, at construction, and answers version questions against its
 * GA section. Every check goes through CompareVersions, which parses both strings as
 * System.Version. Each value must therefore be a dotted numeric version, or the parse throws. When
 * the Veltebex version check fails, the inputs and the outcome are also sent to
 * ApplicationInsights.
 */
using Veltebex.AddIn.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Veltebex.AddIn.Manifest
{
    public class ManifestHandler
    {
        private readonly string jsonString;
        private readonly RootObject rootObject;

        public ManifestHandler(string jsonString)
        {
            this.jsonString = jsonString;
            rootObject = ReadManifest(jsonString);
        }

        public RootObject ReadManifest(string jsonString)
        {
            RootObject rawObject = JsonConvert.DeserializeObject<RootObject>(jsonString);
            // A manifest without the Veltebex minimum gets this fixed default, so
            // MinimumVeltebexVersion and its check have a value to parse.
            if (rawObject.GA.MiniumumVeltebexVersion == null) rawObject.GA.MiniumumVeltebexVersion = "2023.10.12.2";
            return rawObject;
        }

        public RootObject Manifest { get { return rootObject; } }

        public string LatestVersion { get { return rootObject.GA.LatestRelease; } }

        public string MinimumVersion { get { return rootObject.GA.MinimumVersion; } }
        public string MinimumVeltebexVersion { get { return rootObject.GA.MiniumumVeltebexVersion; } }

        /// <summary>
        /// True when LatestRelease is above myVersion; for example, mine 1.2 and latest 1.3 compare
        /// as positive.
        /// </summary>
        public bool NewerVersionExists(string myVersion) { return CompareVersions(myVersion, LatestVersion) > 0; }
        /// <summary>
        /// Equal versions pass, because CompareVersions returns 0 for them.
        /// </summary>
        public bool SatisfyMinimumVersion(string myVersion) { return CompareVersions(myVersion, MinimumVersion) <= 0; }
        public bool SatisfyMinimumVeltebexVersion(string myVersion) {
            bool result = CompareVersions(myVersion, MinimumVeltebexVersion) <= 0;
            if (!result)
            {
                Dictionary<string, string> _custom = new Dictionary<string, string>()
                        {
                            {"myVersion", myVersion},
                            {"MinimumVeltebexVersion", MinimumVeltebexVersion},
                            {"result", result.ToString() }
                        };
                ApplicationInsights.TrackEvent("SatisfyMinimumVeltebexVersion Failed", _custom);
            }
            return result;
        }


        /// <summary>
        /// The argument order is reversed, so a positive result means theirVersion is newer. Each
        /// part is compared as a number, so 1.10 ranks above 1.9, and a null or non-numeric string
        /// makes the constructor throw.
        /// </summary>
        private static int CompareVersions(string myVersion, string theirVersion) { return new Version(theirVersion).CompareTo(new Version(myVersion)); }
    }

}
