/*
 * Formats the status of a digital DC input channel report as text for the log viewer.
 */
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using System.Text;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels.LogViewer.StatusReports
{
    public class DigitalDcInputReportViewModel: ChannelReportViewModel
    {
        #region Constructors

        public DigitalDcInputReportViewModel(DigitalDcInputReport digitalDcInputReport, ChannelStatusViewModel channelStatus):
            base(digitalDcInputReport, channelStatus)
        { }

        #endregion




        #region UI Properties

        public override string Status
        {
            get
            {
                var chanRpt = ChannelReport as DigitalDcInputReport;

                var sb = new StringBuilder();
                // On each side, closed takes precedence over open, so at most one text per side
                // appears.
                if(chanRpt.IsClosedToMinus)
                {
                    sb.Append(LogViewerRes.ChannelReportIsClosedToMinusHeaderText);
                }
                else if(chanRpt.IsOpenToMinus)
                {
                    sb.Append(LogViewerRes.ChannelReportIsOpenToMinusHeaderText);
                }

                // The plus side follows the minus side. For example, closed to minus and open to
                // plus gives the two texts joined by ", ".
                if(chanRpt.IsClosedToPlus)
                {
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportIsClosedToPlusHeaderText);
                }
                else if(chanRpt.IsOpenToPlus)
                {
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportIsOpenToPlusHeaderText);
                }

                // With no state reported on either side, the channel is shown as off.
                if(sb.Length == 0)
                {
                    sb.Append(LogViewerRes.ChannelOffText);
                }

                return sb.ToString();
            }
        }
        #endregion
    }
}
