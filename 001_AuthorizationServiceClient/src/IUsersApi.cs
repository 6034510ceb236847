/*
 * Declares async user calls in two groups: the current-user calls, the all-users listing and the
 * email lookup take no organization id, while the rest take an organization id as their first
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client
{
    public interface IUsersApi
    {
        Task<HttpResponse<IEnumerable<UserResponseDto>>> GetAllUsersAsync();

        /// <summary>
        /// Takes no id, so no parameter here chooses which user counts as current.
        /// </summary>
        Task<HttpResponse<UserResponseDto>> GetCurrentUserAsync();

        Task<HttpResponse> CurrentUserChangePasswordAsync(ChangePasswordDto dto);

        Task<HttpResponse<UserResponseDto>> CurrentUserUpdateAsync(UserPatchDto dto);

        /// <summary>
        /// Takes the organization id, then the user id, then the payload.
        /// </summary>
        Task<HttpResponse<UserResponseDto>> SetUserAsync(Guid organizationId, Guid userId, SetUserDto dto);
        
        Task<HttpResponse<UserResponseDto>> GetByEmailAsync(string email);
        
        Task<HttpResponse<IEnumerable<UserResponseDto>>> GetUsersAsync(Guid organizationId);

        Task<HttpResponse<UserResponseDto>> GetByIdAsync(Guid organizationId, Guid id);

        Task<HttpResponse<UserResponseDto>> AddAsync(Guid organizationId, UserPostDto dto);

        Task<HttpResponse<UserResponseDto>> UpdateAsync(Guid organizationId, Guid userId, UserPatchDto dto);

        Task<HttpResponse> DeleteAsync(Guid organizationId, Guid userId);
    }
}
