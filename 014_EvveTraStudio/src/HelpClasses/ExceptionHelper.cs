/*
 * Extension helpers that turn a failed cloud HTTP response into either a typed exception or a
 * readable message. Both public methods read the response body through the shared private parser,
 * which treats it as a JSON array of error objects and substitutes one placeholder object when
 * parsing fails. ThrowIfNull is a separate argument guard.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Studio.Services;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Studio.HelpClasses
{
    public static class ExceptionHelper
    {
        public static void ThrowIfNull(this object o, string name)
        {
            if (o == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static async Task<Exception> GetKnownException(this CustomHttpRequestException e)
        {
            // An Unauthorized status returns before the response body is read at all.
            if (e.HttpResponse.StatusCode == HttpStatusCode.Unauthorized) return new UnAuthorizedHttpResponseException();

            // The first error object with code "1000" and a known scope decides the result. If no
            // object matches, the original exception is returned unchanged.
            foreach (var content in await GetHtttpRequestExceptionErrorContents(e))
            {
                if (content["code"].ToString().Equals("1000") && content["scope"].ToString().Equals("issue-conflict"))
                {
                    return new ConcurrencyViolationException("Concurrency Violation detected", e);
                }
                
                if(content["code"].ToString().Equals("1000") && content["scope"].ToString().Equals("node-manage-blocked"))
                {
                    return new InsufficientNodePermissionException();
                }
            }

            return e;
        }

        public static async Task<string> FormattedMessage(this CustomHttpRequestException e)
        {
            // Starting from null works because += on a null string concatenates as if it were
            // empty.
            string message = null;
            // Failures while reading or formatting are swallowed so the caller always gets text
            // back.
            try
            {
                foreach(var content in await GetHtttpRequestExceptionErrorContents(e))
                {
                    message += $"{content["message"]}. ErrorCode: {content["code"]}, Scope: {content["scope"]}, Status: {e.HttpResponse.StatusCode}.\r\n";
                }
            }
            catch (Exception)
            {
                // Ignored
            }
            // The message is still empty when the array holds no objects, for example "[]".
            if (String.IsNullOrEmpty(message))
            {
                message = $"Got unexpected error from cloud, responseStatus  {e.HttpResponse.StatusCode} ";
            }

            return message;        
        }

        private static async Task<IEnumerable<JObject>> GetHtttpRequestExceptionErrorContents(CustomHttpRequestException e)
        {
            var errorContent = await e.HttpResponse.HttpResponseMessage.Content.ReadAsStringAsync();
            try
            {
                var jsonArray = JArray.Parse(errorContent);
                // Elements that are not objects are dropped, so an array of plain strings yields
                // an empty sequence.
                return jsonArray.OfType<JObject>();
            }
            catch (Exception)
            {
               // Any parse failure, including valid JSON that is not an array, produces one object
               // that carries the raw body as its message.
               return new List<JObject>() {
                    new JObject(
                        new JProperty("message", string.IsNullOrEmpty(errorContent) ? "unknown" : errorContent),
                        new JProperty("code", "Unknwon"),
                        new JProperty("scope", "unknown"))
                    }; 
            }
        }
    }
}
