/*
 * Maps each target environment to the root URI of the file service. The map is filled once, when
 * the class is first used, and the proxy constructors read from it. Several environments share a
 * root: Local, Localhost and Development share one, Test, Staging and PreProduction share another,
 * and Production and Live share a third.
 */
using EvveTra.Infrastructure.Cloud.Common;
using System;
using System.Collections.Generic;

namespace FileService.Client
{
    public static class FileServiceBaseUrls
    {
        private static readonly Dictionary<TargetEnvironment, Uri> _baseUris = new Dictionary<TargetEnvironment, Uri>();

        /// <summary>
        /// Any environment added twice makes Dictionary.Add throw. Here that surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        static FileServiceBaseUrls()
        {
            // The localhost names reach the local stand-in (stubs/), which speaks plain HTTP.
            AddBaseUri(TargetEnvironment.Local, "http://localhost:44393");
            AddBaseUri(TargetEnvironment.Localhost, "http://localhost:44393");
            AddBaseUri(TargetEnvironment.Development, "http://localhost:44393");
            AddBaseUri(TargetEnvironment.Dev, "https://fileservice-dev.example");
            AddBaseUri(TargetEnvironment.Test, "https://fileservice-test.example");
            AddBaseUri(TargetEnvironment.Staging, "https://fileservice-test.example");
            AddBaseUri(TargetEnvironment.PreProduction, "https://fileservice-test.example");
            AddBaseUri(TargetEnvironment.Production, "https://fileservice.example");
            AddBaseUri(TargetEnvironment.Live, "https://fileservice.example");
        }

        private static void AddBaseUri(TargetEnvironment targetEnvironment, string uri)
        {
            // The string is parsed once here, so a malformed address fails with UriFormatException
            // during type initialization rather than per request.
            _baseUris.Add(targetEnvironment, new Uri(uri));
        }

        public static Uri GetBaseUrl(TargetEnvironment targetEnvironment)
        {
            // An environment with no entry throws KeyNotFoundException, which makes the calling
            // proxy's constructor fail.
            return _baseUris[targetEnvironment];
        }
    }
}
