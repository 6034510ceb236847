/*
 * Works out the current user's license state for one fixed license name from the license and
 * user-license APIs. The result is stored as LicenceInfo on the user context, and the valid flag
 * is copied into the saved user info. It also builds the address where a user can request that
 * license, chosen by the configured target environment.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AuthorizationService.Client;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Models;

namespace EvveTra.Studio.Services
{
    public class LicenseManager
    {
        private const string _licenseName = "EvveTra.LogiX";
        private readonly IUserContext _userContext;
        private readonly ILicensesApi _licensesApi;
        private readonly IUserLicensesApi _userLicensesApi;
        private readonly Settings _settings;
        private readonly SavedUserManager _savedUserManager;

        public LicenseManager(IUserContext userContext,
            ILicensesApi licensesApi,
            IUserLicensesApi userLicensesApi,
            Settings settings,
            SavedUserManager savedUserManager)
        {
            _userContext = userContext;
            _licensesApi = licensesApi;
            _userLicensesApi = userLicensesApi;
            _settings = settings;
            _savedUserManager = savedUserManager;
        }

        /// <summary>
        /// A license found by the valid lookup sets HasValidLicense. Otherwise, the fallback lookup
        /// by application license id can still fill Status, ExpirationDate and StatusReason while
        /// HasValidLicense stays false. With neither found, HasLicense is not set.
        /// </summary>
        public async Task ValidateUserLicense()
        {
            var isValid = false;
            var license = await GetValidUserLicense();

            if(license != null)
            {
                isValid = true;
            }
            else
            {
                license = await GetUserLicense();
            }

            var licenseInfo = new LicenceInfo
            {
                HasValidLicense = isValid,
            };

            if (license != null)
            {
                licenseInfo.HasLicense = true;
                licenseInfo.Status = license.Status;
                licenseInfo.ExpirationDate = license.ExpirationDate;
                licenseInfo.StatusReason = license.StatusReason;
            }

            _userContext.LicenseInfo = licenseInfo;

            SaveLicenseUserInfo();
        }

        /// <summary>
        /// If the application license cannot be found, the null id interpolates as an empty string
        /// and only the base address is returned.
        /// </summary>
        public async Task<string> UserLicenseRequestUrl()
        {
            var license = await GetApplicationLicense();

            return $"{UserLicencesUrl()}{license?.Id}";
        }

        /// <summary>
        /// Returns null when the application license is unknown or the request fails; the user id
        /// and license id together select the record.
        /// </summary>
        private async Task<UserLicenseResponseDto> GetUserLicense()
        {
            var license = await GetApplicationLicense();
            if (license == null)
            {
                return null;
            }

            var response = await _userLicensesApi.GetByIdAsync(_userContext.Id, license.Id);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var userLicense = await response.Content();

            return userLicense;
        }

        private async Task<UserLicenseResponseDto> GetValidUserLicense()
        {
            var response = await _userLicensesApi.GetValidByNameAsync(_userContext.Id, _licenseName);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var userLicense = await response.Content();

            return userLicense;
        }

        /// <summary>
        /// Lists all licenses and picks the first one named by the license-name constant; returns
        /// null on a failed request or when nothing matches.
        /// </summary>
        private async Task<LicenseResponseDto> GetApplicationLicense()
        {
            var response = await _licensesApi.GetAsync(null);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var licenses = await response.Content();

            return licenses.FirstOrDefault(l => l.Name == _licenseName);
        }
        
        private string UserLicencesUrl()
        {
            // Any environment value not listed falls back to the same address as Live.
            return _settings.ExternalTargetEnvironment switch
            {
                TargetEnvironment.Local => "https://localhost:44351/account/user-licenses/",
                TargetEnvironment.Development => "https://accountmanagement-dev.vendor.example/account/user-licenses/",
                TargetEnvironment.Test => "https://account-test.vendor.example/account/user-licenses/",
                TargetEnvironment.Live => "https://account.vendor.example/account/user-licenses/",
                _ => "https://account.vendor.example/account/user-licenses/",
            };
        }

        /// <summary>
        /// Reads the stored user info, overwrites only its HasValidLicense from the user context
        /// and saves it back.
        /// </summary>
        private void SaveLicenseUserInfo()
        {
            var userInfo = _savedUserManager.GetUserInfo();

            userInfo.HasValidLicense = _userContext.HasValidLicense;
            _savedUserManager.SaveUserInfo(userInfo);
        }
    }
}
