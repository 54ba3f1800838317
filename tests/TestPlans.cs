using System;
using System.IO;
using Veltebex.ProjectHost;
using Xunit;

// The add-in and its stand-ins are process-wide (Globals, the EnvironmentService hooks): the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Veltebex.AddIn.Tests
{
    /// <summary>
    /// Opens copies of the host's sample plan, so that the tests leave the tracked plan unchanged.
    /// </summary>
    public static class TestPlans
    {
        /// <summary>
        /// The static constructor runs before any member here, so every host opened through this
        /// class uses the new folder.
        /// </summary>
        static TestPlans()
        {
            // A run keeps the application data (the Dataverse stand-in's working copy, saved connections, log) in a folder of its own
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "veltebex-tests", "config-" + Guid.NewGuid().ToString("N")));
        }

        public static string CopyOfSample()
        {
            string folder = Path.Combine(Path.GetTempPath(), "veltebex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "SamplePlan.json");
            // Throws if SamplePlan.json is missing from the output folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SamplePlan.json"), path);
            return path;
        }

        public static ProjectHost.ProjectHost OpenSample(int copies = 1)
        {
            var paths = new string[copies];
            for (int i = 0; i < copies; i++)
                paths[i] = CopyOfSample();
            return ProjectHost.ProjectHost.Open(paths);
        }
    }
}
