/*
 * Declares async calls that list a user's roles and read, assign or remove one role by user id and
 * role id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client
{
    public interface IUserRolesApi
    {
        Task<HttpResponse<IEnumerable<RoleResponseDto>>> GetRolesByUserAsync(Guid userId);
        Task<HttpResponse<RoleResponseDto>> GetByIdAsync(Guid userId, Guid roleId);
        Task<HttpResponse> AddAsync(Guid userId, Guid roleId);
        Task<HttpResponse> DeleteAsync(Guid userId, Guid roleId);
    }
}
