/*
 * Declares asynchronous operations on the user entries of one node, always addressed by the node
 * id plus a user id for single entries. Reads and writes return user DTOs, while delete returns a
 * bare response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;

namespace FileService.Client
{
    public interface INodeUsersApi
    {
        Task<HttpResponse<IEnumerable<NodeUserResponseDto>>> GetAsync(Guid nodeId);
        Task<HttpResponse<NodeUserResponseDto>> GetByUserIdAsync(Guid nodeId, Guid userId);
        Task<HttpResponse<NodeUserResponseDto>> AddAsync(Guid nodeId, NodeUserPostDto dto);
        Task<HttpResponse<NodeUserResponseDto>> UpdateAsync(Guid nodeId, Guid userId, NodeUserPatchDto dto);
        Task<HttpResponse> DeleteAsync(Guid nodeId, Guid userId);
    }
}
