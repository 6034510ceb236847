// Stand-in for the notification service (notifications and release notes) that 022
// NotificationService.Client calls. It keeps what it is sent in memory while it runs and listens
// on the localhost entry of NotificationServiceBaseUrls. Release notes come in by POST
// api/releasenotes (a ReleaseNotePostDto), as the contract's post DTO describes.
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Stubs;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using NotificationService.Client;
using NotificationService.Contract;

namespace NotificationService.Stub
{
    public static class NotificationServiceStub
    {
        public static WebApplication Create()
        {
            return new NotificationStore().CreateApp(NotificationServiceBaseUrls.GetBaseUrl(TargetEnvironment.Development));
        }
    }

    internal class NotificationStore : StubStore
    {
        // In the order received, so "after a given one" means later in this list.
        private readonly List<NotificationResponseDto> _notifications = new List<NotificationResponseDto>();
        private readonly List<ReleaseNoteResponseDto> _releaseNotes = new List<ReleaseNoteResponseDto>();

        public override void Map(WebApplication app)
        {
            app.MapGet("api/notifications", (HttpRequest r) => Locked(() => List(r)));
            app.MapGet("api/notifications/{id:guid}", (Guid id) => Locked(() => WithNotification(id, Results.Ok)));
            app.MapPost("api/notifications", (NotificationPostDto dto, HttpRequest r) => Locked(() => Add(dto, StubHttp.UserId(r) ?? Guid.Empty)));
            app.MapPatch("api/notifications/{id:guid}", (Guid id, NotificationPatchDto dto) => Locked(() => WithNotification(id, n =>
            {
                if (dto.Concurrency != n.Concurrency)
                {
                    return StubHttp.Conflict("notification");
                }
                n.IsRead = dto.IsRead;
                n.Concurrency = StubHttp.NewConcurrency();
                return Results.Ok(n);
            })));
            app.MapDelete("api/notifications/{id:guid}", (Guid id) => Locked(() => WithNotification(id, n => { _notifications.Remove(n); return Results.NoContent(); })));

            app.MapGet("api/releasenotes/{id:guid}", (Guid id) => Locked(() =>
            {
                var note = _releaseNotes.FirstOrDefault(n => n.Id == id);
                return note == null ? Results.NotFound() : Results.Ok(note);
            }));
            app.MapGet("api/releasenotes", (HttpRequest r) => Locked(() =>
            {
                var system = r.Query["system"].FirstOrDefault();
                IEnumerable<ReleaseNoteResponseDto> notes = _releaseNotes
                    .Where(n => string.IsNullOrEmpty(system) || string.Equals(n.System, system, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(n => n.Date);
                if (int.TryParse(r.Query["count"].FirstOrDefault(), out var count))
                {
                    notes = notes.Take(count);
                }
                return Results.Ok(notes.ToList());
            }));
            app.MapPost("api/releasenotes", (ReleaseNotePostDto dto) => Locked(() =>
            {
                var id = dto.Id == Guid.Empty ? Guid.NewGuid() : dto.Id;
                if (_releaseNotes.Any(n => n.Id == id))
                {
                    return StubHttp.Error(StatusCodes.Status409Conflict, "release-note-exists", "A release note with this id exists.");
                }
                var note = new ReleaseNoteResponseDto { Id = id, System = dto.System, Date = dto.Date, Titel = dto.Titel, Body = dto.Body, Concurrency = StubHttp.NewConcurrency() };
                _releaseNotes.Add(note);
                return Results.Ok(note);
            }));
        }

        private IResult WithNotification(Guid id, Func<NotificationResponseDto, IResult> handler)
        {
            var notification = _notifications.FirstOrDefault(n => n.Id == id);
            return notification == null ? Results.NotFound() : handler(notification);
        }

        private IResult Add(NotificationPostDto dto, Guid userId)
        {
            var notification = new NotificationResponseDto
            {
                Id = Guid.NewGuid(), CreatedDate = DateTime.UtcNow, MessageKey = dto.MessageKey, MessageData = dto.MessageData,
                ExternalReference = dto.ExternalReference, UserId = userId, Concurrency = StubHttp.NewConcurrency(),
                Type = dto.Type, ExpireDate = dto.ExpireDate,
            };
            _notifications.Add(notification);
            return Results.Ok(notification);
        }

        /// <summary>
        /// The caller's latest "count" notifications, newest first; only those received after
        /// afterNotificationId when given; expired ones only with includeExpired.
        /// </summary>
        private IResult List(HttpRequest request)
        {
            var userId = StubHttp.UserId(request) ?? Guid.Empty;
            IEnumerable<NotificationResponseDto> notifications = _notifications;
            if (Guid.TryParse(request.Query["afterNotificationId"].FirstOrDefault(), out var after))
            {
                notifications = notifications.SkipWhile(n => n.Id != after).Skip(1);
            }
            if (!bool.TryParse(request.Query["includeExpired"].FirstOrDefault(), out var includeExpired) || !includeExpired)
            {
                notifications = notifications.Where(n => n.ExpireDate > DateTime.UtcNow);
            }
            var count = int.TryParse(request.Query["count"].FirstOrDefault(), out var c) ? c : int.MaxValue;

            return Results.Ok(notifications.Where(n => n.UserId == userId).Reverse().Take(count).ToList());
        }
    }
}
