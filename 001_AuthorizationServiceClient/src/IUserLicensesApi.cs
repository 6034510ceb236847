/*
 * Declares async calls for users' licenses, listed across users or per user, or read, added,
 * updated and deleted by user id and license id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client
{
    public interface IUserLicensesApi
    {
        /// <summary>
        /// Both filters default to null, so a caller may pass either, both or neither.
        /// </summary>
        Task<HttpResponse<IEnumerable<UserLicenseResponseDto>>> GetAllAsync(Guid? organizationId = null, LicenseStatus? licenseStatus = null);
        
        Task<HttpResponse<IEnumerable<UserLicenseResponseDto>>> GetAsync(Guid userId);

        Task<HttpResponse<UserLicenseResponseDto>> GetByIdAsync(Guid userId, Guid licenseId);

        Task<HttpResponse<UserLicenseResponseDto>> AddAsync(Guid userId, UserLicensePostDto dto);

        Task<HttpResponse<UserLicenseResponseDto>> UpdateAsync(Guid userId, Guid licenseId, UserLicensePatchDto dto);

        Task<HttpResponse> DeleteAsync(Guid userId, Guid licenseId);

        /// <summary>
        /// Takes a name string instead of a license id.
        /// </summary>
        Task<HttpResponse<UserLicenseResponseDto>> GetValidByNameAsync(Guid userId, string name);
    }
}
