/*
 * Declares async calls that list, fetch, create, update and delete roles, addressed by role id and
 * returning HttpResponse wrappers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client
{
    public interface IRolesApi
    {
        Task<HttpResponse<IEnumerable<RoleResponseDto>>> GetAsync();
        Task<HttpResponse<RoleResponseDto>> GetByIdAsync(Guid id);
        Task<HttpResponse<RoleResponseDto>> AddAsync(RolePostDto dto);
        Task<HttpResponse<RoleResponseDto>> UpdateAsync(Guid roleId, RolePatchDto dto);
        /// <summary>
        /// Only delete is declared without a typed role result.
        /// </summary>
        Task<HttpResponse> DeleteAsync(Guid roleId);
    }
}
