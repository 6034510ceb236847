/*
 * Declares the notification operations available to callers: a paged list, lookup by id, create,
 * partial update and delete. Each operation returns an HttpResponse wrapper.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using NotificationService.Contract;

namespace NotificationService.Client
{
    public interface INotificationsApi
    {
        /// <summary>
        /// The implementation always sends count and includeExpired. It sends afterNotificationId
        /// only when it has a value.
        /// </summary>
        Task<HttpResponse<IEnumerable<NotificationResponseDto>>> GetAsync(int count, Guid? afterNotificationId = null, bool includeExpired = false);
        Task<HttpResponse<NotificationResponseDto>> GetByIdAsync(Guid id);
        Task<HttpResponse<NotificationResponseDto>> AddAsync(NotificationPostDto dto);
        Task<HttpResponse<NotificationResponseDto>> UpdateAsync(Guid id, NotificationPatchDto dto);
        Task<HttpResponse> DeleteAsync(Guid id);
    }
}
