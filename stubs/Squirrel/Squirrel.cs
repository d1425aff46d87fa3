// Stand-in for Squirrel.Windows (package not served; it talks to the app's update server and installer).
// Plain stand-in: the update server is never reached, so no update is ever found.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Squirrel
{
    public class SemanticVersion
    {
        public SemanticVersion(Version version) { Version = version; }
        public Version Version { get; }
        public override string ToString() => Version.ToString();
    }

    public class ReleaseEntry
    {
        public ReleaseEntry(SemanticVersion version) { Version = version; }
        public SemanticVersion Version { get; }
    }

    public class UpdateManager : IDisposable
    {
        public UpdateManager(string urlOrPath, string applicationName = null, string rootDirectory = null)
        {
            var exe = Assembly.GetEntryAssembly()?.Location ?? "";
            ApplicationName = applicationName ?? Path.GetFileNameWithoutExtension(exe);
            // An installed app runs from <root>/app-x.y.z/, with Update.exe in <root>.
            RootAppDirectory = rootDirectory ?? Path.GetFullPath(Path.Combine(Path.GetDirectoryName(exe) ?? "", ".."));
        }

        public string ApplicationName { get; }
        public string RootAppDirectory { get; }

        /// <summary>No update server is reached: no update is found and null is returned.</summary>
        public Task<ReleaseEntry> UpdateApp(Action<int> progress = null) => Task.FromResult<ReleaseEntry>(null);

        /// <summary>There is no installer to undo: nothing is removed.</summary>
        public Task FullUninstall() => Task.CompletedTask;

        public void CreateShortcutForThisExe() { }
        public void RemoveShortcutForThisExe() { }

        /// <summary>Starts the running executable again and ends this process.</summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            Process.Start(exeToStart ?? Assembly.GetEntryAssembly().Location, arguments ?? "");
            Environment.Exit(0);
        }

        public void Dispose() { }
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Calls the hook that the installer's command line (--squirrel-install 1.2.3 and the like)
        /// names; with no such argument, nothing is called.
        /// </summary>
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null,
            Action<Version> onAppObsoleted = null, Action<Version> onAppUninstall = null, Action onFirstRun = null, string[] arguments = null)
        {
            var args = arguments ?? Environment.GetCommandLineArgs();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (!Version.TryParse(args[i + 1], out var version)) continue;
                switch (args[i])
                {
                    case "--squirrel-install": onInitialInstall?.Invoke(version); return;
                    case "--squirrel-updated": onAppUpdate?.Invoke(version); return;
                    case "--squirrel-obsolete": onAppObsoleted?.Invoke(version); return;
                    case "--squirrel-uninstall": onAppUninstall?.Invoke(version); return;
                }
            }
        }
    }
}
