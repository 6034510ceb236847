/*
 * Base view model for one channel report inside a channel status message. It resolves the report's
 * unit and physical channel, and gives the log viewer its time, unit, channel, type and status
 * texts. Subclasses override Status. ToString joins all the fields into the tab-separated line
 * that the log viewer writes to disk.
 */
using System;
using System.Text;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using GalaSoft.MvvmLight;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels.LogViewer.StatusReports
{
    public class ChannelReportViewModel:ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// channelStatus must not be null, since its Unit is read here; Unit, and therefore
        /// Channel, may be null.
        /// </summary>
        public ChannelReportViewModel(ChannelReport channelReport, ChannelStatusViewModel channelStatus)
        {
            this.ChannelReport = channelReport;
            this.ChannelStatus = channelStatus;

            this.Unit = ChannelStatus.Unit;
            this.Channel = GetPhysicalChannel();
        }

        private ChannelViewModel GetPhysicalChannel()
        {
	        // ChannelNr is one-based, so channel 1 maps to index 0 of the physical channels group;
	        // with no unit the result is null.
	        return this.Unit?.GetPhysicalChannelsGroup().Channels[ChannelReport.ChannelNr-1];
        }

        #endregion




        /// <summary>
        /// Shared by subclasses to join status flags with ", " without a leading separator.
        /// </summary>
        public void AddSeparatorIfNotEmpty(StringBuilder sb)
        {
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }
        }



        #region UI Properties

        public string Time
        {
            get
            {
                // Uses the timestamp of the whole status message, so every report from one message
                // shows the same time.
                return ChannelStatus.channelStatus.Timestamp.ToString("yyyy-MMM-dd HH:mm:ss.fff");
            }
        }

        public override string ToString()
        {
            // Unit and Channel are formatted with their own ToString, and a null one formats as an
            // empty value.
            return String.Format("{0}: {1}\t{2}: {3}\t{4}: {5}\t{6}: {7}\t{8}: {9}", LogViewerRes.MessageTimeHeaderText, this.Time, LogViewerRes.ChannelReportUnitHeaderText, this.Unit, LogViewerRes.ChannelReportChannelHeaderText, this.Channel, LogViewerRes.ChannelReportTypeHeaderText, this.Type, LogViewerRes.MessageStatusHeaderText, this.Status);
        }
		

        public string UnitText
        {
            get
            {
                var sb = new StringBuilder();

                // The numeric source is always shown; the unit name is added only when a matching
                // unit was found in the project.
                sb.AppendFormat("{0} {1}", LogViewerRes.ChannelReportUnitHeaderText, ChannelStatus.channelStatus.EvveTraSource);

                if (this.Unit != null)
                {
                    sb.AppendFormat(", {0}", this.Unit.Name);
                }

                return sb.ToString();
            }
        }

        public string ChannelText
        {
            get
            {
                var sb = new StringBuilder();

                sb.AppendFormat("{0} {1}", LogViewerRes.ChannelReportChannelHeaderText, ChannelReport.ChannelNr);

                if (this.Channel != null)
                {
                    sb.AppendFormat(", {0}", this.Channel.Name);
                }

                return sb.ToString();
            }
        }

        public string Type
        {
            get
            {
                // Digital and analogue inputs share the Input label; any other report type outside
                // digital output shows Unknown.
                if (this.ChannelReport is DigitalDcInputReport || ChannelReport is AnalogueDcInputReport)
                {
                    return CommonRes.Input;
                }
                if (this.ChannelReport is DigitalDcOutputReport)
                {
                    return CommonRes.Output;
                }
                else
                {
                    return CommonRes.Unknown;
                }
            }
        }

        public virtual string Status
        {
            get
            {
                // Fallback text for report types that have no subclass of their own.
                return String.Format("{0}: {1}", LogViewerRes.ChannelReportAlternateSettingHeaderText, ChannelReport.AlternateSetting);
            }
        }

        #endregion








        #region Properties

        public ChannelStatusViewModel ChannelStatus { get; private set; }

        public ChannelViewModel Channel { get; private set; }

        public UnitViewModel Unit { get; private set; }

	    internal ChannelReport ChannelReport { get; }

        #endregion
    }
}
