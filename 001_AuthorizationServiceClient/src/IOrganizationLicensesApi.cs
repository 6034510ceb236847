/*
 * Declares async calls that fetch, attach and detach a license under one organization; every call
 * takes the organization id first, then the license id.
 */
using System;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client
{
    public interface IOrganizationLicensesApi
    {
        Task<HttpResponse<LicenseResponseDto>> GetByIdAsync(Guid organizationId, Guid licenseId);

        Task<HttpResponse> AddAsync(Guid organizationId, Guid licenseId);

        Task<HttpResponse> DeleteAsync(Guid organizationId, Guid licenseId);
    }
}
