using System;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using NotificationService.Client;
using NotificationService.Contract;
using Xunit;

namespace EvveTra.Tests.Cloud
{
    // Release notes and notifications through 022 against the notification service stand-in.
    public class NotificationServiceClientTests : IClassFixture<NotificationServiceStandIn>
    {
        private readonly NotificationServiceStandIn _standIn;
        private readonly NotificationsApi _notifications;
        private readonly ReleaseNotesApi _releaseNotes;

        public NotificationServiceClientTests(NotificationServiceStandIn standIn)
        {
            _standIn = standIn;
            var client = new HttpClient(new TokenConfiguration());
            _notifications = new NotificationsApi(client, TargetEnvironment.Development);
            _releaseNotes = new ReleaseNotesApi(client, TargetEnvironment.Development);
        }

        [Fact]
        public async Task ListsTheLatestReleaseNotesOfASystem()
        {
            var system = "EvveTra.Studio " + Guid.NewGuid();
            using (var publisher = new System.Net.Http.HttpClient { BaseAddress = new Uri(_standIn.Url) })
            {
                foreach (var (day, title) in new[] { (1, "1.0"), (20, "1.2"), (10, "1.1") })
                {
                    var note = new ReleaseNotePostDto { System = system, Date = new DateTime(2026, 3, day), Titel = title, Body = "Changes" };
                    (await publisher.PostAsJsonAsync("api/releasenotes", note)).EnsureSuccessStatusCode();
                }
            }

            Assert.Equal(new[] { "1.2", "1.1" }, (await _releaseNotes.Get(system, 2).Content()).Select(n => n.Titel));
            var all = await _releaseNotes.Get(system).Content();
            Assert.Equal("1.0", (await _releaseNotes.GetByIdAsync(all.Last().Id).Content()).Titel);
        }

        [Fact]
        public async Task ListsNotificationsAfterAGivenOneAndMarksOneRead()
        {
            var first = await _notifications.AddAsync(new NotificationPostDto { MessageKey = "firmware-available", MessageData = "1.2.0" }).Content();
            var second = await _notifications.AddAsync(new NotificationPostDto { MessageKey = "project-shared", Type = NotificationTypeDto.Critical }).Content();
            await _notifications.AddAsync(new NotificationPostDto { MessageKey = "maintenance", ExpireDate = DateTime.UtcNow.AddDays(-1) }).Content();

            Assert.Equal(second.Id, Assert.Single(await _notifications.GetAsync(10, first.Id).Content()).Id);
            Assert.Equal(2, (await _notifications.GetAsync(10, first.Id, includeExpired: true).Content()).Count());
            Assert.Equal(first.Id, (await _notifications.GetAsync(2).Content()).Last().Id);

            var read = await _notifications.UpdateAsync(second.Id, new NotificationPatchDto { IsRead = true, Concurrency = second.Concurrency }).Content();
            Assert.True(read.IsRead);
            Assert.Equal(NotificationTypeDto.Critical, read.Type);
        }
    }
}
