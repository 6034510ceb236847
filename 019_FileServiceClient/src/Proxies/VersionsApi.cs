/*
 * Lists, reads, adds, updates and deletes the versions of one node. Each call targets
 * "api/nodes/{nodeId}/versions" under the environment's root. Single-version calls append either
 * the version's GUID or its number as a further path segment. Every call goes through the injected
 * IHttpClient, and its task is turned into a response wrapper.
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
    public class VersionsApi : IVersionsApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        private Uri ApiUrl(Guid nodeId)
        {
            // The node id is built into the path on each call, so one instance serves any node.
            return _baseUri.Append($"api/nodes/{nodeId}/versions");
        }

        public VersionsApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment) { }

        public VersionsApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = FileServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        public Task<HttpResponse<IEnumerable<VersionResponseDto>>> GetAsync(Guid nodeId)
        {
            return _httpClient.GetAsync(ApiUrl(nodeId)).ToHttpResponseAsync<IEnumerable<VersionResponseDto>>();
        }

        public Task<HttpResponse<VersionResponseDto>> GetByIdAsync(Guid nodeId, Guid id)
        {
            // The version's GUID fills the segment after "versions".
            return _httpClient.GetAsync(ApiUrl(nodeId).Append(id)).ToHttpResponseAsync<VersionResponseDto>();
        }

        public Task<HttpResponse<VersionResponseDto>> GetByVersionAsync(Guid nodeId, int version)
        {
            // The version number fills the same path position that GetByIdAsync uses for a GUID.
            // For example, version 3 gives ".../versions/3".
            return _httpClient.GetAsync(ApiUrl(nodeId).Append(version.ToString())).ToHttpResponseAsync<VersionResponseDto>();
        }

        public Task<HttpResponse<VersionResponseDto>> UpdateAsync(Guid nodeId, Guid id, VersionPatchDto dto)
        {
            // Update and delete address a version by GUID only, never by number.
            return _httpClient.PatchAsync(ApiUrl(nodeId).Append(id), dto).ToHttpResponseAsync<VersionResponseDto>();
        }

        public Task<HttpResponse> DeleteAsync(Guid nodeId, Guid id)
        {
            return _httpClient.DeleteAsync(ApiUrl(nodeId).Append(id)).ToHttpResponseAsync();
        }

        public Task<HttpResponse<VersionResponseDto>> AddAsync(Guid nodeId, VersionPostDto dto)
        {
            // Creation posts the dto to the collection path, with no version segment.
            return _httpClient.PostAsync(ApiUrl(nodeId), dto).ToHttpResponseAsync<VersionResponseDto>();
        }
    }
}
