/*
 * Declares asynchronous content operations for a node under a given storage strategy. Reading
 * returns a stream response, writing sends a byte array with a concurrency string and returns the
 * updated node, and deleting returns a bare response.
 */
using System;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;

namespace FileService.Client
{
    public interface IContentsApi
    {
        Task<HttpStreamResponse> GetContentAsync(Guid nodeId, StorageStrategy storageStrategy, int? version = null, string apiKey = null, bool returnWithFullContent = true);
        Task<HttpResponse<NodeResponseDto>> SetContentAsync(Guid nodeId, byte[] content, StorageStrategy storageStrategy, string concurrency, string versionDescription = null, bool assureUnversionedIsVersioned = false);
        /// <summary>
        /// Both reading and deleting take an optional version number that defaults to null.
        /// </summary>
        Task<HttpResponse> DeleteContentAsync(Guid nodeId, StorageStrategy storageStrategy, int? version = null);
    }
}
