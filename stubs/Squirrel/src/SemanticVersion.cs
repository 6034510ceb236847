// Stand-in for Squirrel's SemanticVersion (the Squirrel updater library is not served by the
// package feed): major.minor.patch[.revision][-prerelease], ordered as semantic versions are.
using System;
using System.Linq;

namespace Squirrel
{
    public class SemanticVersion : IComparable<SemanticVersion>
    {
        private readonly int[] _numbers;

        public SemanticVersion(string version)
        {
            var parts = version.Split(new[] { '-' }, 2);
            _numbers = parts[0].Split('.').Select(int.Parse).ToArray();
            if (_numbers.Length < 2 || _numbers.Length > 4)
                throw new FormatException($"'{version}' is not a version.");

            Release = parts.Length > 1 ? parts[1] : string.Empty;
        }

        public string Release { get; }

        public int CompareTo(SemanticVersion other)
        {
            for (var i = 0; i < 4; i++)
            {
                var compared = _numbers.ElementAtOrDefault(i).CompareTo(other._numbers.ElementAtOrDefault(i));
                if (compared != 0)
                    return compared;
            }

            // A pre-release comes before the release of the same numbers.
            if (Release.Length == 0 || other.Release.Length == 0)
                return Release.Length == other.Release.Length ? 0 : Release.Length == 0 ? 1 : -1;

            return string.CompareOrdinal(Release, other.Release);
        }

        public override string ToString() => string.Join(".", _numbers) + (Release.Length > 0 ? "-" + Release : string.Empty);
    }
}
