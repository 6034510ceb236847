// Stand-in for Squirrel's ReleaseEntry and UpdateInfo (the Squirrel updater library is not served
// by the package feed). A release list (RELEASES) has one line per package:
// "<SHA1> <file name> <size>", the file name being <id>-<version>[-full|-delta].nupkg.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Squirrel
{
    public class ReleaseEntry
    {
        private static readonly Regex FileName = new Regex(@"^(?<id>.+?)-(?<version>\d+(\.\d+){1,3}(-(?!(full|delta)\.nupkg$)[0-9A-Za-z.]+?)?)(-(?<kind>full|delta))?\.nupkg$", RegexOptions.IgnoreCase);

        private ReleaseEntry(string sha1, string filename)
        {
            var match = FileName.Match(filename);
            if (!match.Success)
                throw new FormatException($"'{filename}' is not a release package name.");

            SHA1 = sha1;
            Filename = filename;
            Version = new SemanticVersion(match.Groups["version"].Value);
            IsDelta = string.Equals(match.Groups["kind"].Value, "delta", StringComparison.OrdinalIgnoreCase);
        }

        public string SHA1 { get; }

        public string Filename { get; }

        public SemanticVersion Version { get; }

        public bool IsDelta { get; }

        public static List<ReleaseEntry> ParseReleaseFile(string content)
        {
            return content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line =>
                {
                    var fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length != 3)
                        throw new FormatException($"'{line}' is not a release line.");

                    return new ReleaseEntry(fields[0], Path.GetFileName(fields[1]));
                })
                .ToList();
        }
    }

    public enum UpdaterIntention
    {
        Update
    }

    public class UpdateInfo
    {
        /// <summary>
        /// The newest full release; the installed one when nothing newer is listed.
        /// </summary>
        public ReleaseEntry FutureReleaseEntry { get; internal set; }

        /// <summary>
        /// The full releases newer than the installed version, oldest first.
        /// </summary>
        public List<ReleaseEntry> ReleasesToApply { get; internal set; } = new List<ReleaseEntry>();
    }
}
