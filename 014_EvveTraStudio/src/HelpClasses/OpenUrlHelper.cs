using System.Diagnostics;

namespace EvveTra.Studio.HelpClasses
{
    public static class OpenUrlHelper
    {
        /// <summary>
        /// Opens the address in the user's default browser.
        /// </summary>
        public static void OpenBrowser(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
