/*
 * Implements the notification calls over an injected IHttpClient. Each method builds a URI under
 * the api/notifications route of the environment's base URI and issues the matching HTTP verb. The
 * reply is then converted with ToHttpResponseAsync. The base URI is fixed at construction, while
 * the route is rebuilt every time ApiUrl is read.
 */
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using NotificationService.Contract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NotificationService.Client
{
    public class NotificationsApi : INotificationsApi
    {
        private readonly IHttpClient _httpClient;

        private readonly Uri _baseUri;

        private Uri ApiUrl => _baseUri.Append("api/notifications");

        /// <summary>
        /// Reads the resolver's environment once and delegates to the other constructor. A later
        /// change in the resolver does not affect this instance.
        /// </summary>
        public NotificationsApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver)
            : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        public NotificationsApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            // Throws for an environment without a mapping, so misconfiguration surfaces at
            // construction rather than on the first request.
            _baseUri = NotificationServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        public Task<HttpResponse<IEnumerable<NotificationResponseDto>>> GetAsync(int count, Guid? afterNotificationId = null, bool includeExpired = false)
        {
            var uri = ApiUrl;

            var query = new QueryParameters();

            // Both of these parameters are always added, including includeExpired when it is
            // false.
            query.Add(() => count);
            query.Add(() => includeExpired);
            // The afterNotificationId parameter is omitted entirely unless the caller supplies a
            // value.
            if (afterNotificationId.HasValue)
            {
                query.Add(() => afterNotificationId);
            }

            uri = uri.Append(query);
            return _httpClient.GetAsync(uri).ToHttpResponseAsync<IEnumerable<NotificationResponseDto>>();
        }
        public Task<HttpResponse<NotificationResponseDto>> GetByIdAsync(Guid id)
        {
            // The id becomes a path segment after the collection route; update and delete use the
            // same per-id route.
            return _httpClient.GetAsync(ApiUrl.Append(id)).ToHttpResponseAsync<NotificationResponseDto>();
        }

        public Task<HttpResponse<NotificationResponseDto>> AddAsync(NotificationPostDto dto)
        {
            return _httpClient.PostAsync(ApiUrl, dto).ToHttpResponseAsync<NotificationResponseDto>();
        }

        public Task<HttpResponse<NotificationResponseDto>> UpdateAsync(Guid id, NotificationPatchDto dto)
        {
            // Sends the partial-update DTO with PATCH rather than PUT.
            return _httpClient.PatchAsync(ApiUrl.Append(id), dto).ToHttpResponseAsync<NotificationResponseDto>();
        }

        public Task<HttpResponse> DeleteAsync(Guid id)
        {
            // Uses the non-generic conversion, so no response body is deserialised.
            return _httpClient.DeleteAsync(ApiUrl.Append(id)).ToHttpResponseAsync();
        }
    }
}
