using System;

namespace EvveTra.Infrastructure.Http.Core
{
    /// <summary>
    /// Describes one error reported by a service; metadata is optional and defaults to null. The
    /// scope is the service's name for the kind of error ("issue-conflict", "node-manage-blocked").
    /// </summary>
    public class HttpError
    {
        public HttpError(string scope, int code, string message, string metadata = null)
        {
            Scope = scope;
            Code = code;
            Message = message;
            Metadata = metadata;
        }

        public string Scope { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        public string Metadata { get; set; }
    }
}
