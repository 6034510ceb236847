using System;

namespace EvveTra.Studio.Core.EventAggregator
{
    /// <summary>A notice for the user's status row; the Exception, when set, is logged.</summary>
    public class NotificationMessage
    {
        public Severity Severity { get; set; }

        public string Message { get; set; }

        public Exception Exception { get; set; }

        public string Title { get; set; }
    }
}
