/*
 * Release note returned to clients, matching the patch body field for field, Concurrency included.
 */
using EvveTra.Infrastructure.Http.Core;
using System;

namespace NotificationService.Contract
{
    public class ReleaseNoteResponseDto : IConcurrency
    {
        public Guid Id { get; set; }

        public string System { get; set; }

        public DateTime Date { get; set; }

        public string Titel { get; set; }

        public string Body { get; set; }

        public string Concurrency { get; set; }
    }
}
