/*
 * Declares asynchronous node operations: searching, listing live or deleted nodes, fetching one
 * node or its path, and adding, patching and deleting nodes. The listing calls share optional
 * paging over NodeSortableProperty and an optional search text, and every call returns a wrapped
 * HTTP response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;

namespace FileService.Client
{
    public interface INodesApi
    {
        /// <summary>
        /// Unlike GetAsync, search requires a set of extensions and filters by several parent nodes
        /// rather than one parent id; every other filter is optional.
        /// </summary>
        Task<HttpResponse<IEnumerable<NodeResponseDto>>> SearchAsync(IEnumerable<string> extensions, IEnumerable<Guid> parentNodes = null,  PagingDto<NodeSortableProperty> paging = null, string searchText = null);
        Task<HttpResponse<IEnumerable<NodeResponseDto>>> GetAsync(Guid? parentId = null, bool includeDeleted = false, IEnumerable<NodeType> nodeTypes = null, IEnumerable<NodePermission> nodePermissions = null, PagingDto<NodeSortableProperty> paging = null, string searchText = null);
        Task<HttpResponse<IEnumerable<NodeResponseDto>>> GetDeletedAsync(IEnumerable<NodeType> nodeTypes = null, PagingDto<NodeSortableProperty> paging = null, string searchText = null);
        Task<HttpResponse<NodeResponseDto>> GetByIdAsync(Guid id, string apiKey = null);
        Task<HttpResponse<NodeResponseDto>> AddAsync(NodePostDto dto);
        Task<HttpResponse<NodeResponseDto>> UpdateAsync(Guid id, NodePatchDto dto);
        /// <summary>
        /// The hard-delete flag defaults to false, so callers must explicitly opt in to remove
        /// content and references.
        /// </summary>
        Task<HttpResponse> DeleteAsync(Guid id, bool hardDeleteWithContentAndReferences = false);
        Task<HttpResponse<NodeResponsePathDto>> GetPathAsync(Guid id);
    }
}
