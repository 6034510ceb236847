/*
 * Formats the status of an analogue DC input channel report for the log viewer. The base class
 * supplies unit, channel, time and type; this class overrides only Status and picks the text by
 * the report's SignalType.
 */
using System;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.ChannelStatus;
using System.Text;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels.LogViewer.StatusReports
{
    public class AnalogueDcInputReportViewModel: ChannelReportViewModel
    {
        #region Constructors

        public AnalogueDcInputReportViewModel(AnalogueDcInputReport analogueDcInputReport, ChannelStatusViewModel channelStatus):
            base(analogueDcInputReport, channelStatus)
        { }

        #endregion



        #region UI Properties

        public override string Status
        {
            get
            {
                var chanRpt = ChannelReport as AnalogueDcInputReport;
                // The constructor accepts only an AnalogueDcInputReport, so this cast does not
                // yield null.
                return FormatStatusString(chanRpt);
            }
        }

        #endregion





        private string FormatStatusString(AnalogueDcInputReport analogueDcInputReport)
        {
            var sb = new StringBuilder();

            switch (analogueDcInputReport.SignalType)
            {
                case AnalogSignalType.AbsoluteVoltageMilliVolt:
                    sb.AppendFormat("{0} mV", analogueDcInputReport.MilliVolt);
                    break;

                case AnalogSignalType.AbsoluteVoltageMicroAmpere:
                    sb.AppendFormat("{0} µA", analogueDcInputReport.MicroAmpere);
                    break;

                case AnalogSignalType.AbsoluteOhm:
                    // The raw value is in tenths of an ohm: 1234 divided by 10 is 123.4, printed
                    // with one decimal as 123.4 Ω.
                    sb.AppendFormat("{0:0.0} Ω", analogueDcInputReport.AbsoluteOhm / 10.0);
                    break;

                case AnalogSignalType.Multiswitch:
                    // Multiswitch inputs show the header and the switch number instead of a
                    // measurement.
                    sb.AppendFormat("{0}: {1}", LogViewerRes.ChannelReportSwitchNumberHeaderText, analogueDcInputReport.SwitchNumber);
                    break;

                case AnalogSignalType.FireAlarm:
                    // Each active fire alarm flag is appended in this fixed order, separated by ",
                    // ". With active and powered-on both set, the result is the fire alarm header,
                    // ": ", then those two texts joined by ", ".
                    if (analogueDcInputReport.FireAlarm.IsFireAlarmActive)
                    {
                        AddSeparatorIfNotEmpty(sb);
                        sb.Append(LogViewerRes.AnalogueDcInputReportFireAlarmActiveHeaderText);
                    }
                    if (analogueDcInputReport.FireAlarm.IsLoopOKActive)
                    {
                        AddSeparatorIfNotEmpty(sb);
                        sb.Append(LogViewerRes.AnalogueDcInputReportLoopOKHeaderText);
                    }
                    if (analogueDcInputReport.FireAlarm.IsFuseTrippedActive)
                    {
                        AddSeparatorIfNotEmpty(sb);
                        sb.Append(LogViewerRes.AnalogueDcInputReportFuseTrippedHeaderText);
                    }
                    if (analogueDcInputReport.FireAlarm.IsLoopFailedActive)
                    {
                        AddSeparatorIfNotEmpty(sb);
                        sb.Append(LogViewerRes.AnalogueDcInputReportLoopFailedHeaderText);
                    }
                    if (analogueDcInputReport.FireAlarm.IsPoweredOnActive)
                    {
                        AddSeparatorIfNotEmpty(sb);
                        sb.Append(LogViewerRes.AnalogueDcInputReportPoweredOnHeaderText);
                    }
                    // When no flag is set, the channel is shown as off instead of a bare header.
                    if (sb.Length == 0)
                    {
                        sb.Append(LogViewerRes.ChannelOffText);
                    }
                    else
                    {
                        // The header is inserted at the front only after the flags are known, so
                        // it never appears on its own.
                        sb.Insert(0, String.Format("{0}: ", LogViewerRes.AnalogueDcInputReportFireAlarmHeaderText));
                    }
                break;


                // Unknown and any unlisted signal type show Unknown.
                case AnalogSignalType.Unknown:
                default:
                    sb.Append(CommonRes.Unknown);
                    break;
            }
            
            // Falls back to the off text for any case that appended nothing.
            if (sb.Length == 0)
            {
                sb.Append(LogViewerRes.ChannelOffText);
            }

            return sb.ToString();
        }
    }
}
