/*
 * Creation body for a release note; the client supplies the Id itself.
 */
using System;

namespace NotificationService.Contract
{
    public class ReleaseNotePostDto
    {
        public Guid Id { get; set; }

        public string System { get; set; }

        public DateTime Date { get; set; }

        public string Titel { get; set; }

        public string Body { get; set; }
    }
}
