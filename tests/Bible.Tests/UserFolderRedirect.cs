using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Bible.Tests
{
    /// <summary>
    /// The user's own folder (CommonFunctions.GetUserLocalSettingsFolder: the bookmarks, the user
    /// comments) is, on Linux where the tests run, one of this test run's, removed when it ends: the
    /// tests leave nothing in the user's folder, and runs at the same time do not share its files.
    /// </summary>
    internal static class UserFolderRedirect
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            string folder = Path.Combine(Path.GetTempPath(), "Bible.Tests" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            };
        }
    }
}
