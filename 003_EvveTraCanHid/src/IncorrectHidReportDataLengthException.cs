/*
 * Exception that keeps a reference to the HID report array it is given, with no message passed.
 */
using System;

namespace EvveTra.Can.Hid
{
    public class IncorrectHidReportDataLengthException : ApplicationException
    {
        public byte[] Report { get; private set; }

        public IncorrectHidReportDataLengthException(byte[] report)
        {
            Report = report;
        }

    }
}
