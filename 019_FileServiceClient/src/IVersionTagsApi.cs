/*
 * Declares asynchronous operations on version tags, which are addressed by their own id rather
 * than through a node. Search takes a required name and an optional type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;

namespace FileService.Client
{
    public interface IVersionTagsApi
    {
        Task<HttpResponse<IEnumerable<VersionTagResponseDto>>> SearchAsync(string name, string type = null);
        Task<HttpResponse<VersionTagResponseDto>> AddAsync( VersionTagPostDto dto );
        Task<HttpResponse<VersionTagResponseDto>> GetByIdAsync(Guid id);
        Task<HttpResponse> DeleteAsync(Guid id);
    }
}
