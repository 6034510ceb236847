/*
 * Creation body for a notification, with defaults for Type and ExpireDate.
 */
using System;

namespace NotificationService.Contract
{
    public class NotificationPostDto
    {
        public string MessageKey { get; set; }

        public string MessageData { get; set; }

        public string ExternalReference { get; set; }

        public NotificationTypeDto Type { get; set; } = NotificationTypeDto.Normal;

        /// <summary>
        /// Evaluated at construction: one day past creation, in UTC.
        /// </summary>
        public DateTime ExpireDate { get; set; } = DateTime.UtcNow.AddDays(1);
    }
}
