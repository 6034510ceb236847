// Part of the local stand-ins (stubs/) for the cloud services: the in-memory store behind each
// one's routes, the signed-in user read from the bearer token of a request and the error body the
// services answer with. Token signatures are not checked.
using System;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace EvveTra.Stubs
{
    /// <summary>
    /// A stand-in's store, kept in memory: its routes, each answered under one lock.
    /// </summary>
    public abstract class StubStore
    {
        private readonly object _gate = new object();

        /// <summary>
        /// The stand-in on the localhost authority of its client's base URL, with the store's routes.
        /// </summary>
        public WebApplication CreateApp(Uri baseUrl)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(baseUrl.GetLeftPart(UriPartial.Authority));
            var app = builder.Build();
            Map(app);
            return app;
        }

        public abstract void Map(WebApplication app);

        protected IResult Locked(Func<IResult> handler)
        {
            lock (_gate)
            {
                return handler();
            }
        }
    }

    public static class StubHttp
    {
        /// <summary>
        /// The "sub" claim of the request's bearer JWT as a user id; null without a readable one.
        /// </summary>
        public static Guid? UserId(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.Ordinal))
            {
                return null;
            }

            var parts = header.Substring("Bearer ".Length).Split('.');
            try
            {
                using var payload = JsonDocument.Parse(Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(parts.Length > 1 ? parts[1] : "")));
                return payload.RootElement.TryGetProperty("sub", out var sub) && Guid.TryParse(sub.GetString(), out var id) ? id : null;
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// An error answer: a JSON array with one error of code 1000 and the given scope.
        /// </summary>
        public static IResult Error(int statusCode, string scope, string message)
        {
            return Results.Json(new[] { new { code = 1000, scope, message } }, statusCode: statusCode);
        }

        public static IResult Conflict(string what)
        {
            return Error(StatusCodes.Status409Conflict, "issue-conflict", $"The {what} was changed by someone else (concurrency token does not match).");
        }

        public static string NewConcurrency()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
