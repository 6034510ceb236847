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
        /// Signs a user in (password grant): the token response, with the access and the refresh
        /// token. A refused sign-in throws <see cref="CustomHttpRequestException"/>.
        /// </summary>
        public Task<JObject> RequestPasswordTokenAsync(string clientId, string clientSecret, string userName, string password)
        {
            return PostAsync(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "client_id", clientId },
                { "client_secret", clientSecret },
                { "username", userName },
                { "password", password }
            });
        }

        /// <summary>
        /// Trades the refresh token for a new access token (refresh_token grant). A refused
        /// refresh throws <see cref="CustomHttpRequestException"/>.
        /// </summary>
        public async Task<string> RefreshTokenAsync(string clientId, string clientSecret, string refreshToken)
        {
            var token = await PostAsync(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "client_id", clientId },
                { "client_secret", clientSecret },
                { "refresh_token", refreshToken }
            });
            return (string)token["access_token"];
        }

        private async Task<JObject> PostAsync(Dictionary<string, string> form)
        {
            var response = await _client.PostAsync(_tokenEndpoint, new FormUrlEncodedContent(form)).ToHttpResponseAsync<JObject>();
            return await response.Content();
        }
    }
}
