/*
 * Update body for a release note: every editable field plus Id and the IConcurrency value.
 */
using EvveTra.Infrastructure.Http.Core;
using System;

namespace NotificationService.Contract
{
    public class ReleaseNotePatchDto : IConcurrency
    {
        public Guid Id { get; set; }

        public string System { get; set; }

        public DateTime Date { get; set; }

        public string Titel { get; set; }

        public string Body { get; set; }

        public string Concurrency { get; set; }
    }
}
