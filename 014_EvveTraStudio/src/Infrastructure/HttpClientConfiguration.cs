/*
 * Supplies the bearer token for outgoing HTTP calls from the user context, or null when there is
 * no token; ResolveOriginator and ResolveCorrelationId always return null. The token's expiry,
 * moved five minutes earlier, is parsed from the JWT once and cached in tokenExpiresAt. Once that
 * moment has passed, TokenCreator is asked for a new token using the settings' client credentials
 * and the user's refresh token. The new token is written back to the user context and its expiry
 * is cached the same way.
 */
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.OpenIdConnect;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using EvveTra.Studio.Contexts;

namespace EvveTra.Studio.Infrastructure
{
    public class HttpClientConfiguration : IHttpClientConfiguration
    {
        private readonly IUserContext _userContext;
        private readonly Settings _settings;
        private DateTime? tokenExpiresAt;
        public HttpClientConfiguration(IUserContext userContext, Settings settings)
        {
            _userContext = userContext;
            _settings = settings;
        }

        public Task<string> ResolveOriginator()
        {
            return Task.FromResult<string>(null);
        }

        public async Task<string> ResolveToken()
        {
            if (string.IsNullOrEmpty(_userContext.Token))
            {
                return null;
            }

            if (!tokenExpiresAt.HasValue)
            {
                var xx = new JwtSecurityToken(_userContext.Token);
                // Example: a token valid to 12:00 UTC is treated as expired from 11:55 UTC onward.
                tokenExpiresAt = xx.ValidTo.AddMinutes(-5);
            }

            if (tokenExpiresAt < SystemTime.UtcNow)
            {
                var tokenCreators = new TokenCreator(_settings.ExternalTargetEnvironment);
                var refreshedToken = await tokenCreators.RefreshTokenAsync(_settings.ClientId, _settings.ClientSecret, _userContext.RefreshToken);
                _userContext.Token = refreshedToken;
                var token = new JwtSecurityToken(_userContext.Token);
                tokenExpiresAt = token.ValidTo.AddMinutes(-5);
            }

            return _userContext.Token;
        }

        public Task<string> ResolveCorrelationId()
        {
            return Task.FromResult<string>(null);
        }
    }
}
