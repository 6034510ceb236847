using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AuthorizationService.Client;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Proxy;
using Newtonsoft.Json.Linq;

namespace EvveTra.Infrastructure.OpenIdConnect
{
    /// <summary>
    /// Gets access tokens from the OpenID Connect token endpoint of the authorization service of
    /// an environment (the host comes from <see cref="AuthorizationServiceBaseUrls"/>, which is
    /// why this class sits beside the authorization client).
    /// </summary>
    public class TokenCreator
    {
        private static readonly System.Net.Http.HttpClient _client = new System.Net.Http.HttpClient();
        private readonly Uri _tokenEndpoint;

        public TokenCreator(TargetEnvironment targetEnvironment)
        {
            _tokenEndpoint = AuthorizationServiceBaseUrls.GetBaseUrl(targetEnvironment).Append("connect/token");
        }

        /// <summary>
        /// Trades the refresh token for a new access token (refresh_token grant). A refused
        /// refresh throws <see cref="CustomHttpRequestException"/>.
        /// </summary>
        public async Task<string> RefreshTokenAsync(string clientId, string clientSecret, string refreshToken)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "client_id", clientId },
                { "client_secret", clientSecret },
                { "refresh_token", refreshToken }
            });

            var response = await _client.PostAsync(_tokenEndpoint, form).ToHttpResponseAsync<JObject>();
            var token = await response.Content();
            return (string)token["access_token"];
        }
    }
}
