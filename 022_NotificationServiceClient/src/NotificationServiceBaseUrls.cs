using EvveTra.Infrastructure.Cloud.Common;
using System;
using System.Collections.Generic;

namespace NotificationService.Client
{
    internal class NotificationServiceBaseUrls
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        private static Dictionary<TargetEnvironment, Uri> _baseUris;

        static NotificationServiceBaseUrls()
        {
            _baseUris = new Dictionary<TargetEnvironment, Uri>();

            // Adding an environment twice throws an ArgumentException and fails type
            // initialisation.
            AddBaseUri(TargetEnvironment.Local, "https://localhost:44363/");
            AddBaseUri(TargetEnvironment.Dev, "https://notifications-dev.example");
            AddBaseUri(TargetEnvironment.Test, "https://notifications-test.example");
            AddBaseUri(TargetEnvironment.Production, "https://notifications.example");
        }

        private static void AddBaseUri(TargetEnvironment targetEnvironment, string uri)
        {
            _baseUris.Add(targetEnvironment, new Uri(uri));
        }

        public static Uri GetBaseUrl(TargetEnvironment targetEnvironment)
        {
            // Any environment not registered above throws KeyNotFoundException.
            return _baseUris[targetEnvironment];
        }
    }
}
