using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client.Proxies
{
    public class UsersApi : IUsersApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        /// <summary>
        /// Organization-free root used for listing everyone, email lookup and the signed-in user's
        /// endpoints.
        /// </summary>
        private Uri ApiNoOrgUrl => new Uri($"{_baseUri}api/users");

        /// <summary>
        /// Organization-scoped users live under api/organizations/{organizationId}/users, so most
        /// calls need the organization id too.
        /// </summary>
        private Uri ApiUrl(Guid organizationId) => new Uri($"{_baseUri}api/organizations/{organizationId}/users");

        /// <summary>
        /// Resolves the environment once at construction; the base address stays fixed for this
        /// instance.
        /// </summary>
        public UsersApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        public UsersApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = AuthorizationServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        /// <summary>
        /// Get all users that belong to an organization
        /// </summary>
        /// <param name="organizationId"></param>
        /// <returns></returns>
        public Task<HttpResponse<IEnumerable<UserResponseDto>>> GetUsersAsync(Guid organizationId)
        {
            return _httpClient.GetAsync(ApiUrl(organizationId)).ToHttpResponseAsync<IEnumerable<UserResponseDto>>();
        }

        /// <summary>
        /// Get all users
        /// </summary>
        /// <returns></returns>
        public Task<HttpResponse<IEnumerable<UserResponseDto>>> GetAllUsersAsync()
        {
            return _httpClient.GetAsync(ApiNoOrgUrl).ToHttpResponseAsync<IEnumerable<UserResponseDto>>();
        }

        /// <summary>
        /// Get a user
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<HttpResponse<UserResponseDto>> GetByIdAsync(Guid organizationId, Guid id)
        {
            return _httpClient.GetAsync(ApiUrl(organizationId).Append(id)).ToHttpResponseAsync<UserResponseDto>();
        }

        /// <summary>
        /// Get a user by email
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public Task<HttpResponse<UserResponseDto>> GetByEmailAsync(string email)
        {
            QueryParameters parameters = new QueryParameters();
            // The query key comes from the captured variable, giving email={value}; renaming the
            // parameter changes the key sent.
            parameters.Add(() => email);
            return _httpClient.GetAsync(ApiNoOrgUrl.Append(parameters)).ToHttpResponseAsync<UserResponseDto>();
        }

        /// <summary>
        /// Add a new user
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<UserResponseDto>> AddAsync(Guid organizationId, UserPostDto dto)
        {
            // Creates the user inside the given organization; the new user's id comes back in the
            // response.
            return _httpClient.PostAsync(ApiUrl(organizationId), dto).ToHttpResponseAsync<UserResponseDto>();
        }

        /// <summary>
        /// Update a user
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="userId"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<UserResponseDto>> UpdateAsync(Guid organizationId, Guid userId, UserPatchDto dto)
        {
            // Sent as PATCH to the organization-scoped path, so the dto carries only the fields to
            // change.
            return _httpClient.PatchAsync(ApiUrl(organizationId).Append(userId), dto).ToHttpResponseAsync<UserResponseDto>();
        }

        /// <summary>
        /// Delete a user
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<HttpResponse> DeleteAsync(Guid organizationId, Guid userId)
        {
            return _httpClient.DeleteAsync(ApiUrl(organizationId).Append(userId)).ToHttpResponseAsync();
        }

        /// <summary>
        /// Get the current user. 
        /// </summary>
        /// <returns></returns>
        public Task<HttpResponse<UserResponseDto>> GetCurrentUserAsync()
        {
            // "current" sits in the same position as a user id, so it resolves to the signed-in
            // user of the request rather than an id.
            return _httpClient.GetAsync(ApiNoOrgUrl.Append("current")).ToHttpResponseAsync<UserResponseDto>();
        }

        /// <summary>
        /// Update the current user
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<UserResponseDto>> CurrentUserUpdateAsync(UserPatchDto dto)
        {
            // Updates the signed-in user through the organization-free path, so no organization id
            // is needed.
            return _httpClient.PatchAsync(ApiNoOrgUrl.Append("current"), dto).ToHttpResponseAsync<UserResponseDto>();
        }

        /// <summary>
        /// Allow a currently logged in user to set their password (provide required information as dto)
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse> CurrentUserChangePasswordAsync(ChangePasswordDto dto)
        {
            // Posts to api/users/current/changepassword with no typed response body, so callers
            // check only the status.
            return _httpClient.PostAsync(ApiNoOrgUrl.Append("current/changepassword"), dto).ToHttpResponseAsync();
        }

        /// <summary>
        /// Allow an admin to set user with correct dto
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="userId"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<UserResponseDto>> SetUserAsync(Guid organizationId, Guid userId, SetUserDto dto)
        {
            // Produces api/organizations/{organizationId}/users/{userId}/set and returns the
            // resulting user.
            return _httpClient.PostAsync(ApiUrl(organizationId).Append(userId).Append("set"), dto).ToHttpResponseAsync<UserResponseDto>();
        }
    }
}
