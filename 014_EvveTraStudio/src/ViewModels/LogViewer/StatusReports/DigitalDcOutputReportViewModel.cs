/*
 * Formats the status of a digital DC output channel report for the log viewer by listing every
 * active flag.
 */
using System.Text;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels.LogViewer.StatusReports
{
    public class DigitalDcOutputReportViewModel : ChannelReportViewModel
    {
        #region Constructors

        public DigitalDcOutputReportViewModel(DigitalDcOutputReport digitalDcOutputReport, ChannelStatusViewModel channelStatus) :
            base(digitalDcOutputReport, channelStatus)
        { }

        #endregion



        #region UI Properties

        public override string Status
        {
            get
            {
                // The constructor accepts only a DigitalDcOutputReport, so this cast holds.
                var chanRpt = ChannelReport as DigitalDcOutputReport;

                var sb = new StringBuilder();
                // The eight flags are checked independently in this fixed order, which is also the
                // order they appear in the text. Each flag is prefixed with ", " unless it comes
                // first; for example, IsLocked and IsMosFetOn give the two texts joined by ", ".
                if (chanRpt.DimmerMode)
                {
                    // The separator call adds nothing here because the builder is still empty; it
                    // keeps every branch the same shape.
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportDimmerModeHeaderText);
                }

                if (chanRpt.IsDisabled)
                {
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportIsDisabledHeaderText);
                }

                if (chanRpt.IsFuseIsolated)
                {
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportIsFuseIsolatedHeaderText);
                }

                if (chanRpt.IsFuseTripped)
                {
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportIsFuseTrippedHeaderText);
                }

                if (chanRpt.IsLocked)
                {
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportIsLockedHeaderText);
                }

                if (chanRpt.IsMosFetOn)
                {
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportIsMosFetOnHeaderText);
                }

                if (chanRpt.IsOverCurrentAlarmTriggered)
                {
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportIsOverCurrentAlarmTriggeredHeaderText);
                }

                if (chanRpt.IsUnderCurrentAlarmTriggered)
                {
                    AddSeparatorIfNotEmpty(sb);
                    sb.Append(LogViewerRes.ChannelReportIsUnderCurrentAlarmTriggeredHeaderText);
                }


                // The channel is reported as off only when no flag at all is set.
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
