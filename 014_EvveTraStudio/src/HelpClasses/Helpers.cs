using System;
using System.Diagnostics;
using System.Reflection;

namespace EvveTra.Studio.HelpClasses
{
    public static class Helpers
    {
        /// <summary>
        /// The Studio's product version (informational version, e.g. "2.3.0").
        /// </summary>
        public static string GetProductVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        }

        /// <summary>
        /// The Studio's file version, written into saved projects.
        /// </summary>
        public static Version GetFileVersion()
        {
            return new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
        }
    }
}
