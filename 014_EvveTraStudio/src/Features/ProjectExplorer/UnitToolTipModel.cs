/*
 * Builds the data behind a unit's tool tip. For each direction, it counts the unit's physical
 * channels by active group name, and it counts virtual channels by unit channel group name. The
 * public constructor stores the unit and calls Refresh. Refresh recomputes all three summaries
 * from Unit.ChannelGroups and assigns fresh objects to the properties, so change notifications
 * reach bound views. The nested classes are plain result rows, summary containers and sample
 * subclasses with fixed data.
 */
using System.Collections.ObjectModel;
using System.Linq;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class UnitToolTipModel : ObservableObject
    {
        private ChannelDirectionSummaryModel _inputsSummary;
        
        public ChannelDirectionSummaryModel InputsSummary
        {
            get => _inputsSummary;
            // Set from MvvmLight's ObservableObject stores the value and raises PropertyChanged
            // only when the value differs.
            set => Set(() => InputsSummary, ref _inputsSummary, value);
        }
        
        public ChannelDirectionSummaryModel OutputsSummary
        {
            get => _outputsSummary;
            set => Set(() => OutputsSummary, ref _outputsSummary, value);
        }

        private ChannelDirectionSummaryModel _outputsSummary;
        
        public ObservableCollection<VirtualGroupCount> VirtualChannelGroupCounts
        {
            get => _virtualChannelGroupCounts;
            set => Set(() => VirtualChannelGroupCounts, ref _virtualChannelGroupCounts, value);
        }
        
        private ObservableCollection<VirtualGroupCount> _virtualChannelGroupCounts;
        
        public UnitViewModel Unit { get; set; }
        
        /// <summary>
        /// Leaves Unit null and skips Refresh, so subclasses can set the properties themselves;
        /// Refresh needs Unit to be set.
        /// </summary>
        protected UnitToolTipModel()
        {
        }

        public UnitToolTipModel(UnitViewModel unit)
        {
            Unit = unit;
            Refresh();
        }

        /// <summary>
        /// Call this again after the unit's channels change. Each step replaces its property with a
        /// new object rather than editing the old one.
        /// </summary>
        public void Refresh()
        {
            RefreshInputsSummary();
            RefreshOutputsSummary();
            RefreshVirtualChannelGroupCounts();
        }

        private void RefreshVirtualChannelGroupCounts()
        {
            // Takes every channel from the groups other than the physical one and sorts them by
            // unit channel group name, so the later grouping comes out alphabetical.
            var virtualGroupChannelCountAssignments = Unit.ChannelGroups
                .Where(cg => cg.ChannelGroupId != ChannelGroup.WellKnownId.PhysicalChannels)
                .SelectMany(cg => cg.Channels)
                .OrderBy(c => c.UnitChannelGroup.Name)
                .ToArray();
            
            // Gives one entry per distinct unit channel group name with its channel count. For
            // example, channels named GSM, EnOcean, GSM yield EnOcean 1, then GSM 2.
            var virtualGroupChannelCountAssignmentGroups = virtualGroupChannelCountAssignments
                .GroupBy(channel => channel.UnitChannelGroup.Name)
                .ToArray();

            VirtualChannelGroupCounts = new ObservableCollection<VirtualGroupCount>(
                virtualGroupChannelCountAssignmentGroups.Select(g => new VirtualGroupCount(g.Key, g.Count())));
        }

        private void RefreshInputsSummary()
        {
            InputsSummary = GetChannelDirectionSummary(ViewModels.Resources.CommonRes.Inputs, ChannelDirection.Input);
        }

        private void RefreshOutputsSummary()
        {
            OutputsSummary = GetChannelDirectionSummary(ViewModels.Resources.CommonRes.Outputs, ChannelDirection.Output);
        }

        /// <summary>
        /// Channels with Direction Both pass both the input filter and the output filter, so one
        /// such channel is counted in each summary.
        /// </summary>
        private ChannelDirectionSummaryModel GetChannelDirectionSummary(string title, ChannelDirection direction)
        {
            // only get the unit's physical channels
            var channels = Unit.ChannelGroups
                .Where(x => x.ChannelGroupId == ChannelGroup.WellKnownId.PhysicalChannels)
                .SelectMany(cg => cg.Channels.Where(c => c.Direction == direction || c.Direction == ChannelDirection.Both))
                .ToArray();

            // Empty or null names are dropped and duplicates are removed. Sorting here fixes the
            // order of the final groups, since GroupBy keeps the order in which keys first appear.
            var activeGroupNames = channels
                .SelectMany(c => c.ActiveGroupNames)
                .Where(n => !string.IsNullOrEmpty(n))
                .Distinct()
                .OrderBy(n => n)
                .ToArray();

            // Pairs each name with each channel and keeps only the pairs where the channel lists
            // that name, so a channel counts once per group. For example, if A lists Digital and
            // Analog and B lists Digital, the result is Analog 1, Digital 2.
            var activeGroups = activeGroupNames
                .SelectMany(
                    groupName => channels,
                    (groupName, channel) => new {groupName, channel}
                )
                .Where(a => a.channel.ActiveGroupNames.Contains(a.groupName))
                .GroupBy(a => a.groupName, a => a.channel)
                .ToArray();
            
            // Every name came from at least one channel, so no count is zero. With no matching
            // channels, the summary holds an empty list.
            var result = new ChannelDirectionSummaryModel
            {
                Title = title,
                GroupCounts = new ObservableCollection<GroupCount>(activeGroups.Select(g => new GroupCount(g.Key, g.Count())))
            };

            return result;
        }

        /// <summary>
        /// The constructor starts Title and GroupCounts as an empty string and an empty collection,
        /// so a fresh instance holds no nulls.
        /// </summary>
        public class ChannelDirectionSummaryModel : ObservableObject
        {
            public string Title
            {
                get => _title;
                set => Set(() => Title, ref _title, value);
            }

            public ObservableCollection<GroupCount> GroupCounts
            {
                get => _groupCounts;
                set => Set(() => GroupCounts, ref _groupCounts, value);
            }
            
            private ObservableCollection<GroupCount> _groupCounts;
            private string _title;

            public ChannelDirectionSummaryModel()
            {
                Title = string.Empty;
                GroupCounts = new ObservableCollection<GroupCount>();
            }
        }

        /// <summary>
        /// Sample input summary with fixed counts, titled from the same resource as the real input
        /// summary.
        /// </summary>
        public class MockInChannelDirectionSummaryModel : ChannelDirectionSummaryModel
        {
            public MockInChannelDirectionSummaryModel()
            {
                Title = ViewModels.Resources.CommonRes.Inputs;
                GroupCounts = new ObservableCollection<GroupCount>
                {
                    new GroupCount("Digital Inputs", 11),
                    new GroupCount("Analog Inputs", 11),
                };
            }
        }

        public class MockOutChannelDirectionSummaryModel : ChannelDirectionSummaryModel
        {
            public MockOutChannelDirectionSummaryModel()
            {
                Title = ViewModels.Resources.CommonRes.Outputs;
                GroupCounts = new ObservableCollection<GroupCount>
                {
                    new GroupCount("Window Wiper", 16),
                    new GroupCount("Digital +", 16),
                    new GroupCount("Digital", 4),
                    new GroupCount("Signal Drive (50 mA)", 4),
                };
            }
        }

        /// <summary>
        /// Plain row with no change notification; Refresh shows changes by building new rows in a
        /// new collection.
        /// </summary>
        public class GroupCount
        {
            public string Name { get; set; }
            public int Count { get; set; }

            public GroupCount(string name, int count)
            {
                Name = name;
                Count = count;
            }
        }

        public class VirtualGroupCount
        {
            public string ChannelGroupName { get; set; }
            public int Count { get; set; }

            /// <summary>
            /// Every row returns the same resource text, whatever its group name or count.
            /// </summary>
            public string VirtualChannelGroupWarningText
            {
                get => Features.ProjectExplorer.UnitToolTipResources.VirtualChannelGroupWarningText;
            }

            public VirtualGroupCount(string channelGroupName, int count)
            {
                ChannelGroupName = channelGroupName;
                Count = count;
            }
        }
    }
}
