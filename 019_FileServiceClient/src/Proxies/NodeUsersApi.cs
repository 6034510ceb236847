/*
 * Lists, reads, adds, updates and removes the user entries of one file service node. Each call
 * targets "api/nodes/{nodeId}/users" under the environment's root. The single-user operations
 * append the user id as a further path segment. Every call goes through the injected IHttpClient,
 * and its task is turned into a response wrapper.
 */
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FileService.Client.Proxies
{
    public class NodeUsersApi : INodeUsersApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        private Uri ApiUrl(Guid nodeId)
        {
            // The path is rebuilt on each call from the node id, so one instance can serve any
            // node.
            return _baseUri.Append($"api/nodes/{nodeId}/users");
        }

        public NodeUsersApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment) { }

        public NodeUsersApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = FileServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        public Task<HttpResponse<IEnumerable<NodeUserResponseDto>>> GetAsync(Guid nodeId)
        {
            return _httpClient.GetAsync(ApiUrl(nodeId)).ToHttpResponseAsync<IEnumerable<NodeUserResponseDto>>();
        }

        public Task<HttpResponse<NodeUserResponseDto>> GetByUserIdAsync(Guid nodeId, Guid userId)
        {
            // GetByUserIdAsync, UpdateAsync and DeleteAsync share this form: ".../users/{userId}".
            return _httpClient.GetAsync(ApiUrl(nodeId).Append(userId)).ToHttpResponseAsync<NodeUserResponseDto>();
        }

        public Task<HttpResponse<NodeUserResponseDto>> AddAsync(Guid nodeId, NodeUserPostDto dto)
        {
            // The collection path without a user id is used for creation, with the dto as the
            // request body.
            return _httpClient.PostAsync(ApiUrl(nodeId), dto).ToHttpResponseAsync<NodeUserResponseDto>();
        }

        public Task<HttpResponse<NodeUserResponseDto>> UpdateAsync(Guid nodeId, Guid userId, NodeUserPatchDto dto)
        {
            var uri = ApiUrl(nodeId).Append(userId);
            return _httpClient.PatchAsync(uri, dto).ToHttpResponseAsync<NodeUserResponseDto>();
        }

        public Task<HttpResponse> DeleteAsync(Guid nodeId, Guid userId)
        {
            return _httpClient.DeleteAsync(ApiUrl(nodeId).Append(userId)).ToHttpResponseAsync();
        }
    }
}
