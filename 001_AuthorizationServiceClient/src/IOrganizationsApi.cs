/*
 * Declares async calls that list, fetch, create, update and delete organizations, each returning
 * an HttpResponse wrapper.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client
{
    public interface IOrganizationsApi
    {
        Task<HttpResponse<IEnumerable<OrganizationResponseDto>>> ListAsync();

        Task<HttpResponse<OrganizationResponseDto>> GetByIdAsync(Guid id);

        Task<HttpResponse<OrganizationResponseDto>> AddAsync(OrganizationPostDto dto);

        Task<HttpResponse<OrganizationResponseDto>> UpdateAsync(Guid id, OrganizationPatchDto dto);

        /// <summary>
        /// Delete uses the non-generic HttpResponse, so no organization result type is declared for
        /// the caller.
        /// </summary>
        Task<HttpResponse> DeleteAsync(Guid id);
    }
}
