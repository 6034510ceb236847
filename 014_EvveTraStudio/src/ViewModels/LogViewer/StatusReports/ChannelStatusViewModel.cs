/*
 * Wraps one channel status message and exposes its reports as view models. It chooses a subclass
 * per report type so that each shows its own status text.
 */
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels.LogViewer.StatusReports
{
    public class ChannelStatusViewModel: ViewModelBase
    {
        /// <summary>
        /// Read by ChannelReportViewModel for the message timestamp and source address.
        /// </summary>
        internal ChannelStatusPg channelStatus;

        #region Constructors

        /// <summary>
        /// Without a unit, reports show only the source address and the channel number.
        /// </summary>
        public ChannelStatusViewModel(ChannelStatusPg channelStatus):this(channelStatus, null)
        { }

        public ChannelStatusViewModel(ChannelStatusPg channelStatus, UnitViewModel unit)
        {
            this.channelStatus = channelStatus;
            this.Unit = unit;
            // The proxy receives the message's reports, a way back from a view model to its
            // report, and the creation function below.
            Reports = new ViewModelCollectionProxy<ChannelReportViewModel, ChannelReport>(this.channelStatus.Reports,
	            crvm => crvm.ChannelReport,
	            cr => GetChannelReportViewModel(cr));
        }

        #endregion



        private ChannelReportViewModel GetChannelReportViewModel(ChannelReport channelReport)
        {
            if (channelReport is DigitalDcInputReport)
            {
                return new DigitalDcInputReportViewModel(channelReport as DigitalDcInputReport, this);
            }
            else if (channelReport is DigitalDcOutputReport)
            {
                return new DigitalDcOutputReportViewModel(channelReport as DigitalDcOutputReport, this);
            }
            else if (channelReport is AnalogueDcInputReport)
            {
                return new AnalogueDcInputReportViewModel(channelReport as AnalogueDcInputReport, this);
            }

            // Report types with no dedicated view model fall back to the base class, whose Status
            // shows the alternate setting.
            return new ChannelReportViewModel(channelReport, this);
        }



        #region UI Properties

        public UnitViewModel Unit { get; private set; }

        public ViewModelCollectionProxy<ChannelReportViewModel, ChannelReport> Reports { get; set; }

        #endregion
    }
}
