/*
 * Lists, reads, adds and deletes the relations of one version of a node. Each call targets
 * "api/nodes/{nodeId}/versions/{nodeVersionId}/relations" under the environment's root. Reading or
 * deleting a single relation appends its id as a further path segment. Every call goes through the
 * injected IHttpClient, and its task is turned into a response wrapper.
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
    public class VersionRelationsApi : IVersionRelationsApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        private Uri ApiUrl(Guid nodeId, Guid nodeVersionId)
        {
            // Both ids are part of the path, so a relation is always addressed through its node
            // and version.
            return _baseUri.Append($"api/nodes/{nodeId}/versions/{nodeVersionId}/relations");
        }

        public VersionRelationsApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment) { }

        public VersionRelationsApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = FileServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        public Task<HttpResponse<IEnumerable<VersionRelationResponseDto>>> GetAsync(Guid nodeId, Guid nodeVersionId)
        {
            return _httpClient.GetAsync(ApiUrl(nodeId, nodeVersionId)).ToHttpResponseAsync<IEnumerable<VersionRelationResponseDto>>();
        }

        public Task<HttpResponse<VersionRelationResponseDto>> AddAsync(Guid nodeId, Guid nodeVersionId, VersionRelationPostDto dto)
        {
            // Creation posts the dto to the collection path, with no relation id.
            return _httpClient.PostAsync(ApiUrl(nodeId, nodeVersionId), dto).ToHttpResponseAsync<VersionRelationResponseDto>();
        }

        public Task<HttpResponse<VersionRelationResponseDto>> GetByIdAsync(Guid nodeId, Guid nodeVersionId, Guid id)
        {
            // Lookup and delete share the form ".../relations/{id}".
            return _httpClient.GetAsync(ApiUrl(nodeId, nodeVersionId).Append(id)).ToHttpResponseAsync<VersionRelationResponseDto>();
        }

        public Task<HttpResponse> DeleteAsync(Guid nodeId, Guid nodeVersionId, Guid id)
        {
            return _httpClient.DeleteAsync(ApiUrl(nodeId, nodeVersionId).Append(id)).ToHttpResponseAsync();
        }
    }
}
