/*
 * Queries and changes file service nodes under "api/nodes". It offers filtered listing, a listing
 * of deleted nodes, an extension search, lookup by id, its path, and create, update and delete.
 * Filters become query parameters, and paging is appended after them. Every call goes through the
 * injected IHttpClient, and its task is turned into a response wrapper.
 */
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace FileService.Client.Proxies
{
    public class NodesApi : INodesApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        /// <summary>
        /// This is recomputed on every access, so each call starts from a fresh Uri built from the
        /// fixed root.
        /// </summary>
        private Uri ApiUrl => _baseUri.Append("api/nodes");

        public NodesApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment) { }

        public NodesApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = FileServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        public Task<HttpResponse<NodeResponseDto>> GetByIdAsync(Guid id, string apiKey = default)
        {
            var uri = ApiUrl.Append(id);

            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            if (!string.IsNullOrEmpty(apiKey))
            {
                // The header is sent only for a non-empty key.
                httpRequestMessage.Headers.Add("api-key", apiKey);
            }

            return _httpClient.SendAsync(httpRequestMessage).ToHttpResponseAsync<NodeResponseDto>();
        }

        public Task<HttpResponse<IEnumerable<NodeResponseDto>>> GetAsync(Guid? parentId = null, bool includeDeleted = false, IEnumerable<NodeType> nodeTypes = null, IEnumerable<NodePermission> nodePermissions = null, PagingDto<NodeSortableProperty> paging = null, string searchText = null)
        {
            var uri = ApiUrl;

            QueryParameters parameters = new QueryParameters();

            if (parentId.HasValue)
            {
                // The parent filter is added only when a parent id is given. includeDeleted, on
                // the next line, is added whether true or false.
                parameters.Add(() => parentId);
            }

            parameters.Add(() => includeDeleted);

            // Each type becomes its own "nodetypes" entry holding the integer enum value. For
            // example, two types give two entries under the same name. A null sequence adds
            // nothing.
            nodeTypes?.ToList().ForEach(nt => parameters.Add("nodetypes", (int)nt));
            nodePermissions?.ToList().ForEach(nt => parameters.Add("nodepermissions", (int)nt));

            // A null or empty search text is omitted.
            if (!string.IsNullOrEmpty(searchText))
            {
                parameters.Add(() => searchText);
            }

            // The filter parameters are appended first and the paging second.
            uri = uri.Append(parameters).Append(paging);

            return _httpClient.GetAsync(uri).ToHttpResponseAsync<IEnumerable<NodeResponseDto>>();
        }

        public Task<HttpResponse<IEnumerable<NodeResponseDto>>> GetDeletedAsync(IEnumerable<NodeType> nodeTypes = null, PagingDto<NodeSortableProperty> paging = null, string searchText = null)
        {
            var uri = ApiUrl;

            // This targets ".../api/nodes/deleted". Deleted nodes have no parent or permission
            // filters here.
            uri = uri.Append("deleted");

            QueryParameters parameters = new QueryParameters();

            nodeTypes?.ToList().ForEach(nt => parameters.Add("nodetypes", (int)nt));

            if (!string.IsNullOrEmpty(searchText))
            {
                parameters.Add(() => searchText);
            }

            uri = uri.Append(parameters).Append(paging);

            return _httpClient.GetAsync(uri).ToHttpResponseAsync<IEnumerable<NodeResponseDto>>();
        }

        public Task<HttpResponse<NodeResponseDto>> AddAsync(NodePostDto dto)
        {
            return _httpClient.PostAsync(ApiUrl, dto).ToHttpResponseAsync<NodeResponseDto>();
        }

        public Task<HttpResponse<NodeResponseDto>> UpdateAsync(Guid id, NodePatchDto dto)
        {
            return _httpClient.PatchAsync(ApiUrl.Append(id), dto).ToHttpResponseAsync<NodeResponseDto>();
        }

        public Task<HttpResponse> DeleteAsync(Guid id, bool hardDeleteWithContentAndReferences = false)
        {
            QueryParameters queryParameters = new QueryParameters();
            // The hard-delete flag is added even when false.
            queryParameters.Add(() => hardDeleteWithContentAndReferences);

            var uri = ApiUrl.Append(id).Append(queryParameters);

            return _httpClient.DeleteAsync(uri).ToHttpResponseAsync();
        }

        public Task<HttpResponse<IEnumerable<NodeResponseDto>>> SearchAsync(IEnumerable<string> extensions, IEnumerable<Guid> parentNodes = null, PagingDto<NodeSortableProperty> paging = null, string searchText = null)
        {
            var uri = ApiUrl;

            QueryParameters parameters = new QueryParameters();
            // Extensions has no null check, so a null sequence throws ArgumentNullException from
            // ToList before any request is made. Each extension becomes a separate "extension"
            // entry.
            extensions.ToList().ForEach(ext => parameters.Add("extension", ext));
            // Parent nodes are optional. Each one becomes its own "parentnode" entry.
            parentNodes?.ToList().ForEach(pn => parameters.Add("parentnode", pn));

            if (!string.IsNullOrEmpty(searchText))
            {
                parameters.Add(() => searchText);
            }

            uri = uri.Append(parameters).Append(paging);

            return _httpClient.GetAsync(uri).ToHttpResponseAsync<IEnumerable<NodeResponseDto>>();
        }

        public Task<HttpResponse<NodeResponsePathDto>> GetPathAsync(Guid id)
        {
            var uri = ApiUrl.Append(id);

            // For example, an id yields ".../api/nodes/{id}/path".
            uri = uri.Append("path");

            return _httpClient.GetAsync(uri).ToHttpResponseAsync<NodeResponsePathDto>();
        }
    }
}
