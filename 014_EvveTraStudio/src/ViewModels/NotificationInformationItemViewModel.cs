/*
 * Holds one notification for display: its message, severity, optional exception and the local time
 * it was created, plus the severity and time already formatted as strings for the view.
 */
using System;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels
{
    public class NotificationInformationItemViewModel
    {
        public string Message { get; private set; }

        public Severity Severity { get; private set; }

        public string SeverityString
        {
            get
            {
                // Uses the severity's enum name as the key into the StatusBarRes resources, so
                // every Severity value needs an entry of that exact name.
                return StatusBarRes.ResourceManager.GetString(Severity.ToString());
            }
        }

        public Exception Exception { get; private set; }

        public DateTime Time { get; private set; }

        public string TimeString
        {
            get
            {
                return Time.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public bool Displayed { get; set; }

        public NotificationInformationItemViewModel(string message, Severity severity, Exception exception)
        {
            // An empty or null message falls back to the exception's text, so in that case the
            // exception must not be null.
            Message = string.IsNullOrEmpty(message) ? exception.Message : message;
            Severity = severity;
            Exception = exception;
            Time = DateTime.Now;
        }
    }
}
