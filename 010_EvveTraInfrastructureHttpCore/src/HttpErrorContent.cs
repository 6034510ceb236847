/*
 * A response's error payload, parsed as a list of service errors.
 */
using System.Collections.Generic;

namespace EvveTra.Infrastructure.Http.Core
{
    public class HttpErrorContent : List<HttpError>
    {
    }
}
