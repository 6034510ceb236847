/*
 * Patch body for a notification: read flag plus the IConcurrency value.
 */
using EvveTra.Infrastructure.Http.Core;

namespace NotificationService.Contract
{
    public class NotificationPatchDto : IConcurrency
    {
        public bool IsRead { get; set; }

        public string Concurrency { get; set; }
    }
}
