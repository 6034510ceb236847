// Stand-in for Squirrel's SquirrelAwareApp, IAppTools and ShortcutLocation (the Squirrel updater
// library is not served by the package feed). Update.exe starts the app with --squirrel-install,
// --squirrel-updated, --squirrel-obsolete or --squirrel-uninstall <version> for the install events,
// after which the app exits, and with --squirrel-firstrun on the first ordinary start.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Squirrel
{
    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1,
        Desktop = 2
    }

    public interface IAppTools
    {
        void CreateShortcutForThisExe(ShortcutLocation locations);

        void RemoveShortcutForThisExe(ShortcutLocation locations);

        void SetProcessAppUserModelId();
    }

    public delegate void SquirrelHook(SemanticVersion version, IAppTools tools);

    public delegate void SquirrelRunHook(SemanticVersion version, IAppTools tools, bool firstRun);

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Runs the hook for the install event named on the command line and ends the process;
        /// on an ordinary start of an installed app it runs onEveryRun and returns.
        /// </summary>
        public static void HandleEvents(SquirrelHook onInitialInstall = null, SquirrelHook onAppUninstall = null, SquirrelRunHook onEveryRun = null)
        {
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var tools = new AppTools();
            if (args.Length >= 2 && args[0].StartsWith("--squirrel-") && args[0] != "--squirrel-firstrun")
            {
                var version = new SemanticVersion(args[1]);
                if (args[0] == "--squirrel-install")
                    onInitialInstall?.Invoke(version, tools);
                else if (args[0] == "--squirrel-uninstall")
                    onAppUninstall?.Invoke(version, tools);

                Environment.Exit(0);
            }

            var installed = UpdateManager.InstalledVersion(out _);
            if (installed != null)
                onEveryRun?.Invoke(installed, tools, args.Contains("--squirrel-firstrun"));
        }

        /// <summary>
        /// Shortcuts and the AppUserModelID are Windows features; elsewhere these do nothing.
        /// </summary>
        private class AppTools : IAppTools
        {
            public void CreateShortcutForThisExe(ShortcutLocation locations)
            {
                UpdateManager.InstalledVersion(out var root);
                if (!OperatingSystem.IsWindows() || root == null)
                    return;

                var exeName = Path.GetFileName(Environment.ProcessPath);
                foreach (var path in ShortcutPaths(locations))
                {
                    // WScript.Shell writes .lnk files.
                    dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                    dynamic link = shell.CreateShortcut(path);
                    link.TargetPath = Path.Combine(root, "Update.exe");
                    link.Arguments = "--processStart \"" + exeName + "\"";
                    link.WorkingDirectory = root;
                    link.Save();
                }
            }

            public void RemoveShortcutForThisExe(ShortcutLocation locations)
            {
                if (!OperatingSystem.IsWindows())
                    return;

                foreach (var path in ShortcutPaths(locations).Where(File.Exists))
                    File.Delete(path);
            }

            public void SetProcessAppUserModelId()
            {
                UpdateManager.InstalledVersion(out var root);
                if (OperatingSystem.IsWindows() && root != null)
                    SetCurrentProcessExplicitAppUserModelID($"com.squirrel.{Path.GetFileName(root)}.{Path.GetFileNameWithoutExtension(Environment.ProcessPath)}");
            }

            private static string[] ShortcutPaths(ShortcutLocation locations)
            {
                var name = Path.GetFileNameWithoutExtension(Environment.ProcessPath) + ".lnk";
                return new[]
                    {
                        (ShortcutLocation.StartMenu, Environment.GetFolderPath(Environment.SpecialFolder.Programs)),
                        (ShortcutLocation.Desktop, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))
                    }
                    .Where(l => locations.HasFlag(l.Item1))
                    .Select(l => Path.Combine(l.Item2, name))
                    .ToArray();
            }

            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);
        }
    }
}
