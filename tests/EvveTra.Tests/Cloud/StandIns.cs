using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AuthorizationService.Stub;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Stub;
using Microsoft.AspNetCore.Builder;
using NotificationService.Stub;
using Xunit;

namespace EvveTra.Tests.Cloud
{
    /// <summary>
    /// Runs a stand-in (stubs/) in this process on the localhost port of its client's URL table.
    /// </summary>
    public abstract class StandIn : IAsyncLifetime
    {
        private WebApplication _app;

        public string Url => _app.Urls.First();

        protected abstract WebApplication Create();

        public async Task InitializeAsync()
        {
            // Another test run on this machine may hold the port for a moment: wait (at most 10 s).
            for (var attempt = 0; ; attempt++)
            {
                _app = Create();
                try
                {
                    await _app.StartAsync();
                    return;
                }
                catch (IOException) when (attempt < 50)
                {
                    await _app.DisposeAsync();
                    await Task.Delay(200);
                }
            }
        }

        public async Task DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }

    public class FileServiceStandIn : StandIn
    {
        protected override WebApplication Create() => FileServiceStub.Create();
    }

    public class NotificationServiceStandIn : StandIn
    {
        protected override WebApplication Create() => NotificationServiceStub.Create();
    }

    public class AuthorizationServiceStandIn : StandIn
    {
        protected override WebApplication Create() => AuthorizationServiceStub.Create();
    }

    /// <summary>
    /// What the Studio's HttpClientConfiguration gives the HTTP client: the bearer token.
    /// </summary>
    public class TokenConfiguration : IHttpClientConfiguration
    {
        public string Token { get; set; }

        public Task<string> ResolveToken() => Task.FromResult(Token);

        public Task<string> ResolveOriginator() => Task.FromResult<string>(null);

        public Task<string> ResolveCorrelationId() => Task.FromResult<string>(null);
    }

    internal static class Responses
    {
        public static async Task<T> Content<T>(this Task<HttpResponse<T>> call)
        {
            return await (await call).Content();
        }
    }
}
