using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarreTro.Tests
{
    /// <summary>
    /// Points the settings stand-in at a new temporary file, so each test starts from no saved values.
    /// </summary>
    static class TestSettings
    {
        public static string UseNewFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "garretro-tests", Guid.NewGuid() + ".xml");
            Environment.SetEnvironmentVariable("PLUGIN_SETTINGS_FILE", path);
            return path;
        }
    }
}
