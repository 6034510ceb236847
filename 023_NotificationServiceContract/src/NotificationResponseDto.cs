/*
 * Notification returned to clients: the posted fields plus Id, CreatedDate, UserId, IsRead and
 * Concurrency.
 */
using EvveTra.Infrastructure.Http.Core;
using System;

namespace NotificationService.Contract
{
    public class NotificationResponseDto : IConcurrency
    {
        public Guid Id { get; set; }

        public DateTime CreatedDate { get; set; }

        public string MessageKey { get; set; }

        public string MessageData { get; set; }

        public string ExternalReference { get; set; }

        public Guid UserId { get; set; }

        public bool IsRead { get; set; }

        public string Concurrency { get; set; }

        /// <summary>
        /// Unlike the post body, there is no default here, so an unset Type is NotSet.
        /// </summary>
        public NotificationTypeDto Type { get; set; }

        public DateTime ExpireDate { get; set; }
    }
}
