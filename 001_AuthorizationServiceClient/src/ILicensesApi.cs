using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client
{
    /// <summary>
    /// Client for licence records. Each call returns an HttpResponse wrapper, so a failed request
    /// shows up in that response rather than in the returned DTO.
    /// </summary>
    public interface ILicensesApi
    {
        /// <summary>
        /// List all licenses
        /// </summary>
        /// <returns>List of licences (<see cref="LicenseResponseDto"/>)</returns>
        Task<HttpResponse<IEnumerable<LicenseResponseDto>>> GetAsync(Guid? organizationId = null);

        /// <summary>
        /// Get license
        /// </summary>
        /// <param name="id">existing license id</param>
        /// <returns><see cref="LicenseResponseDto"/></returns>
        Task<HttpResponse<LicenseResponseDto>> GetByIdAsync(Guid id);

        /// <summary>
        /// Add new license
        /// </summary>
        /// <returns><see cref="LicenseResponseDto"/></returns>
        Task<HttpResponse<LicenseResponseDto>> AddAsync(LicensePostDto dto);

        /// <summary>
        /// Update license
        /// </summary>
        /// <param name="licenseId">existing license id</param>
        /// <param name="dto">patch object</param>
        /// <returns><see cref="LicenseResponseDto"/></returns>
        Task<HttpResponse<LicenseResponseDto>> UpdateAsync(Guid licenseId, LicensePatchDto dto);

        /// <summary>
        /// Delete license
        /// </summary>
        Task<HttpResponse> DeleteAsync(Guid licenseId);
    }
}
