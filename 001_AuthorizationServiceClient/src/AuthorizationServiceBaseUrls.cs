using System;
using System.Collections.Generic;
using EvveTra.Infrastructure.Cloud.Common;

namespace AuthorizationService.Client
{
    /// <summary>
    /// This class is a helper to retrieve the host address 
    /// based on the environment, so the clients don't need to know them
    /// </summary>
    public static class AuthorizationServiceBaseUrls
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards, so concurrent lookups
        /// need no locking.
        /// </summary>
        private static Dictionary<TargetEnvironment, Uri> _baseUris = new Dictionary<TargetEnvironment, Uri>();

        static AuthorizationServiceBaseUrls()
        {
            // The localhost names reach the local stand-in (stubs/), which speaks plain HTTP.
            AddBaseUri(TargetEnvironment.Local, "http://localhost:44340");
            AddBaseUri(TargetEnvironment.Localhost, "http://localhost:44340");
            AddBaseUri(TargetEnvironment.Development, "http://localhost:44340");
            AddBaseUri(TargetEnvironment.Dev, "https://authorization-dev.example");
            AddBaseUri(TargetEnvironment.Test, "https://id-test.example");
            AddBaseUri(TargetEnvironment.Staging, "https://id-test.example");
            AddBaseUri(TargetEnvironment.PreProduction, "https://id-test.example");
            AddBaseUri(TargetEnvironment.Production, "https://id.example");
            AddBaseUri(TargetEnvironment.Live, "https://id.example");
        }

        private static void AddBaseUri(TargetEnvironment targetEnvironment, string uri)
        {
            // Dictionary.Add throws on a repeated environment, so each environment can be
            // registered only once; a malformed address string throws when the class first
            // initializes.
            _baseUris.Add(targetEnvironment, new Uri(uri));
        }

        public static Uri GetBaseUrl(TargetEnvironment targetEnvironment)
        {
            // Throws KeyNotFoundException for an environment with no registered address; there is
            // no fallback host.
            return _baseUris[targetEnvironment];
        }
    }
}
