/*
 * Models paging and multi-key sorting for requests. Each sort key pairs an enum value with a
 * direction. It renders as the enum name with its first letter lowered, followed by "+" or "-".
 * Keys are joined with commas, so a Sort string such as "name+,createdAt-" can be both produced
 * and parsed back into settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Infrastructure.Http.Core
{
    public enum SortOrder
    {
        /// <summary>Specifies ascending order.</summary>
        Ascending,
        /// <summary>Specifies descending order.</summary>
        Descending,
    }

    /// <summary>
    /// TSortableProperty is meant to be an enum, because ToString uses its name and PagingDto
    /// parses it with Enum.Parse.
    /// </summary>
    public class SortSettingDto<TSortableProperty>
        where TSortableProperty : struct, IConvertible
    {
        public SortOrder Order { get; set; } = SortOrder.Ascending;

        public SortSettingDto()
        {
        }

        public SortSettingDto(SortOrder sortOrder, TSortableProperty orderBy)
        {
            Order = sortOrder;
            OrderBy = orderBy;
        }

        public TSortableProperty OrderBy { get; set; }

        public override string ToString()
        {
            var enumString = $"{OrderBy}";
            // For OrderBy CreatedAt with Descending order, this gives "createdAt" and then
            // "createdAt-".
            var enumStringFirstLetterLowered = $"{enumString.Substring(0, 1).ToLower()}{enumString.Substring(1)}";
            return $"{enumStringFirstLetterLowered}{(Order == SortOrder.Ascending ? "+" : "-")}";
        }
    }

    public class PagingDto<TSortableProperty>
        where TSortableProperty : struct, IConvertible
    {
        /// <summary>
        /// Insertion order is kept, so the first key added is the first key in the Sort string.
        /// </summary>
        private readonly List<SortSettingDto<TSortableProperty>> _sortSettings = new List<SortSettingDto<TSortableProperty>>();

        public const string Descending = "-";
        public const string Ascending = "+";
        public const string Delimiter = ",";

        public int Page { get; set; } = 0;
        public int Size { get; set; } = 0;
        /// <summary>
        /// Setting Sort, even to blank, adds a key, so IsEmpty becomes false afterwards.
        /// </summary>
        public bool IsEmpty => Page == 0 && Size == 0 && !Sorting.Any();

        public string Sort
        {
            get { return string.Join(",", Sorting.Select(s => s.ToString())); }
            set
            {
                // A blank value adds one ascending key for the enum's default (zero) value instead
                // of clearing the keys.
                if (string.IsNullOrWhiteSpace(value))
                {
                    AddSorting(SortOrder.Ascending, default(TSortableProperty));
                    return;
                }

                // The setter appends to any keys already present and never removes them; empty
                // pieces such as those in "a,,b" are skipped.
                var items = value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in items)
                {
                    // A piece "name-" becomes Descending with the name "name". A piece "name+" or
                    // a plain "name" becomes Ascending, and any "+" characters are stripped.
                    var sortOrder = item.EndsWith(Descending) ? SortOrder.Descending : SortOrder.Ascending;
                    var orderByString = item.Replace(sortOrder == SortOrder.Ascending ? Ascending : Descending, "");
                    // Parsing ignores case, so "createdat" matches CreatedAt; a name that is not
                    // in the enum makes Enum.Parse throw.
                    var orderBy = (TSortableProperty)Enum.Parse(typeof(TSortableProperty), orderByString, true);

                    AddSorting(sortOrder, orderBy);
                }
            }
        }

        public IEnumerable<SortSettingDto<TSortableProperty>> Sorting => _sortSettings;

        public void AddSorting(SortOrder sortOrder, TSortableProperty orderBy)
        {
            _sortSettings.Add(new SortSettingDto<TSortableProperty>(sortOrder, orderBy));
        }
    }
}
