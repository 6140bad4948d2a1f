using System.Runtime.CompilerServices;
using Xunit;

// The tests share one home folder and one database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MusicApp.Tests
{
    /// <summary>
    /// AppInfo fixes its folders from HOME at first use, so HOME and the working directory point at
    /// a fresh temp folder before any test touches the program.
    /// </summary>
    internal static class TestSetup
    {
        public static string Home { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            Home = Path.Combine(Path.GetTempPath(), "musicapp-tests-" + Guid.NewGuid().ToString("N"));
            foreach (string dir in new[] { ".config", ".local/share", "Music", "Downloads" })
                Directory.CreateDirectory(Path.Combine(Home, dir));
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", null);
            Directory.SetCurrentDirectory(Home);
        }
    }
}
