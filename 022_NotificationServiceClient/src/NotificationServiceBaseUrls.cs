/*
 * Maps each target environment to the base URI of the notification service. Both API clients call
 * GetBaseUrl from their constructors to fix their base URI. The table is built once during type
 * initialisation, so any failure there makes the whole type unusable.
 */
using EvveTra.Infrastructure.Cloud.Common;
using System;
using System.Collections.Generic;

namespace NotificationService.Client
{
    internal class NotificationServiceBaseUrls
    {
        /// <summary>
        /// Written only by the static constructor and only read afterwards; several environments
        /// share the same Uri value.
        /// </summary>
        private static Dictionary<TargetEnvironment, Uri> _baseUris;

        static NotificationServiceBaseUrls()
        {
            _baseUris = new Dictionary<TargetEnvironment, Uri>();

            // Adding an environment twice throws an ArgumentException and fails type
            // initialisation.
            // The localhost names reach the local stand-in (stubs/), which speaks plain HTTP.
            AddBaseUri(TargetEnvironment.Local, "http://localhost:44363/");
            AddBaseUri(TargetEnvironment.Localhost, "http://localhost:44363/");
            AddBaseUri(TargetEnvironment.Development, "http://localhost:44363/");
            // Dev, unlike Development, points at the remote development host. Test, Staging and
            // PreProduction all share one test host.
            AddBaseUri(TargetEnvironment.Dev, "https://notifications-dev.example");
            AddBaseUri(TargetEnvironment.Test, "https://notifications-test.example");
            AddBaseUri(TargetEnvironment.Staging, "https://notifications-test.example");
            AddBaseUri(TargetEnvironment.PreProduction, "https://notifications-test.example");
            AddBaseUri(TargetEnvironment.Production, "https://notifications.example");
            AddBaseUri(TargetEnvironment.Live, "https://notifications.example");
        }

        private static void AddBaseUri(TargetEnvironment targetEnvironment, string uri)
        {
            // A malformed string makes new Uri throw a UriFormatException, which also fails type
            // initialisation.
            _baseUris.Add(targetEnvironment, new Uri(uri));
        }

        public static Uri GetBaseUrl(TargetEnvironment targetEnvironment)
        {
            // An environment with no entry throws KeyNotFoundException, so a client cannot be
            // constructed for an unmapped TargetEnvironment.
            return _baseUris[targetEnvironment];
        }
    }
}
