using System;
using System.Collections.Generic;
using AuthorizationService.Client.Proxies;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using FileService.Client.Proxies;
using NotificationService.Client;
using Xunit;

namespace EvveTra.Tests.Cloud
{
    public class TargetEnvironmentTests
    {
        // One setting serves all three clients: each cloud environment name is in every URL table,
        // while the Studio's modes (Flashing, CommandLine) and unknown values make the proxy
        // constructors throw before any request.
        [Fact]
        public void EveryCloudEnvironmentIsInEachUrlTableAndOthersThrow()
        {
            var client = new HttpClient(new TokenConfiguration());
            var proxies = new List<Func<TargetEnvironment, object>>
            {
                e => new UsersApi(client, e),
                e => new NodesApi(client, e),
                e => new NotificationsApi(client, e),
            };

            foreach (var environment in Enum.GetValues<TargetEnvironment>())
            {
                foreach (var create in proxies)
                {
                    if (environment == TargetEnvironment.Flashing || environment == TargetEnvironment.CommandLine)
                    {
                        Assert.Throws<KeyNotFoundException>(() => create(environment));
                    }
                    else
                    {
                        Assert.NotNull(create(environment));
                    }
                }
            }
            Assert.Throws<KeyNotFoundException>(() => new NodesApi(client, (TargetEnvironment)99));
        }
    }
}
