/*
 * Declares read-only access to release notes: a single note by id, or a list optionally filtered
 * by system and limited by count.
 */
using EvveTra.Infrastructure.Http.Proxy;
using NotificationService.Contract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NotificationService.Client
{
    public interface IReleaseNotesApi
    {
        Task<HttpResponse<ReleaseNoteResponseDto>> GetByIdAsync(Guid id);
        Task<HttpResponse<IEnumerable<ReleaseNoteResponseDto>>> Get(string system = null, int? count = null);
    }
}
