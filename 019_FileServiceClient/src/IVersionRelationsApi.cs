/*
 * Declares asynchronous operations on the relations of one node version. Every call is addressed
 * by both the node id and the version id, and single-relation reads and deletes also take the
 * relation id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;

namespace FileService.Client
{
    public interface IVersionRelationsApi
    {
        Task<HttpResponse<IEnumerable<VersionRelationResponseDto>>> GetAsync(Guid nodeId, Guid nodeVersionId);
        Task<HttpResponse<VersionRelationResponseDto>> AddAsync(Guid nodeId, Guid nodeVersionId, VersionRelationPostDto dto);
        Task<HttpResponse<VersionRelationResponseDto>> GetByIdAsync(Guid nodeId, Guid nodeVersionId, Guid id);
        Task<HttpResponse> DeleteAsync(Guid nodeId, Guid nodeVersionId, Guid id);
    }
}
