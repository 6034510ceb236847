using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Infrastructure.OpenIdConnect;
using EvveTra.Studio.Contexts;
using Newtonsoft.Json.Linq;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// Signs the user in at the OpenID Connect token endpoint of the authorisation service
    /// (password grant) and fills the user context from the token. When the service cannot be
    /// reached, the user saved at the last online sign-in may go on offline for a limited number
    /// of sign-ins, and only if that user then held a valid licence.
    /// </summary>
    public class AuthorizationManager
    {
        private const int _offlineUsagesAfterOnlineSignIn = 10;
        private readonly IUserContext _userContext;
        private readonly Settings _settings;
        private readonly SavedUserManager _savedUserManager;

        public AuthorizationManager(IUserContext userContext, Settings settings, SavedUserManager savedUserManager)
        {
            _userContext = userContext;
            _settings = settings;
            _savedUserManager = savedUserManager;
        }

        public string GetLastUserName()
        {
            return _savedUserManager.GetUserInfo().Name;
        }

        /// <summary>
        /// Throws when the user is not signed in (refused, or offline without offline use left).
        /// </summary>
        public async Task SignIn(string userName, string password)
        {
            JObject token;
            try
            {
                token = await new TokenCreator(_settings.ExternalTargetEnvironment).RequestPasswordTokenAsync(_settings.ClientId, _settings.ClientSecret, userName, password);
            }
            catch (HttpRequestException e) when (e is not CustomHttpRequestException)
            {
                SignInOffline(userName, e);
                return;
            }

            var accessToken = (string)token["access_token"];
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(accessToken);
            _userContext.ResetUserContext();
            _userContext.Token = accessToken;
            _userContext.RefreshToken = (string)token["refresh_token"];
            _userContext.Id = Guid.Parse(jwt.Subject);
            _userContext.Name = userName;
            _userContext.Principal = new ClaimsPrincipal(new ClaimsIdentity(jwt.Claims, "Bearer", "email", "role"));

            var userInfo = _savedUserManager.GetUserInfo();
            if (userInfo.Id != _userContext.Id)
            {
                userInfo = new UserInfo { Id = _userContext.Id };
            }

            userInfo.Name = userName;
            userInfo.RemainingOfflineUsages = _offlineUsagesAfterOnlineSignIn;
            userInfo.LastOnlineSignIn = DateTime.UtcNow;
            _savedUserManager.SaveUserInfo(userInfo);
        }

        public void SignOut()
        {
            _userContext.ResetUserContext();
        }

        private void SignInOffline(string userName, Exception reason)
        {
            var userInfo = _savedUserManager.GetUserInfo();
            if (!string.Equals(userInfo.Name, userName, StringComparison.OrdinalIgnoreCase) || !userInfo.HasValidLicense || userInfo.RemainingOfflineUsages <= 0)
            {
                throw new InvalidOperationException("The authorisation service cannot be reached and no offline use is left for this user.", reason);
            }

            userInfo.RemainingOfflineUsages--;
            _savedUserManager.SaveUserInfo(userInfo);

            _userContext.ResetUserContext();
            _userContext.Id = userInfo.Id;
            _userContext.Name = userInfo.Name;
            _userContext.Principal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("email", userInfo.Name) }, "Offline", "email", "role"));
            _userContext.IsAuthorizedOffline = true;
            _userContext.RemainingOfflineUsages = userInfo.RemainingOfflineUsages;
        }
    }
}
