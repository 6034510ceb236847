/*
 * Declares asynchronous operations on the versions of one node, always addressed by the node id. A
 * single version can be fetched either by its Guid id or by its integer version number, and an
 * update applies a patch DTO.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;

namespace FileService.Client
{
    public interface IVersionsApi
    {
        Task<HttpResponse<IEnumerable<VersionResponseDto>>> GetAsync( Guid nodeId );
        Task<HttpResponse<VersionResponseDto>> GetByIdAsync( Guid nodeId, Guid id );
        Task<HttpResponse<VersionResponseDto>> GetByVersionAsync( Guid nodeId, int version );
        Task<HttpResponse<VersionResponseDto>> UpdateAsync( Guid nodeId, Guid id, VersionPatchDto dto );
        Task<HttpResponse> DeleteAsync( Guid nodeId, Guid id );
        Task<HttpResponse<VersionResponseDto>> AddAsync( Guid nodeId, VersionPostDto dto );
    }
}
