/*
 * Tool tip model filled with fixed sample counts. It calls the base class's protected
 * parameterless constructor, so no Unit is needed and Refresh never runs.
 */
using System.Collections.ObjectModel;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class MockUnitToolTipModel : UnitToolTipModel
    {
        public MockUnitToolTipModel()
        {
            InputsSummary = new MockInChannelDirectionSummaryModel();
            OutputsSummary = new MockOutChannelDirectionSummaryModel();
            VirtualChannelGroupCounts = new ObservableCollection<VirtualGroupCount>
            {
                new VirtualGroupCount("EnOcean Wireless", 30),
                new VirtualGroupCount("GSM Channels", 20),
            };
        }
    }
}
