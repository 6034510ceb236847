using System;
using System.Linq;
using EvveTra.Infrastructure.Http.Core;

namespace EvveTra.Infrastructure.Http.Proxy
{
    public static class UriExtensions
    {
        /// <summary>
        /// Appends a relative path (one or more segments) with exactly one slash between; a query
        /// already on the Uri stays.
        /// </summary>
        public static Uri Append(this Uri uri, string path)
        {
            var builder = new UriBuilder(uri);
            builder.Path = builder.Path.TrimEnd('/') + "/" + path.TrimStart('/');
            return builder.Uri;
        }

        /// <summary>
        /// Appends the id as a path segment.
        /// </summary>
        public static Uri Append(this Uri uri, Guid id)
        {
            return uri.Append(id.ToString());
        }

        /// <summary>
        /// Appends the parameters to the query; an empty set leaves the Uri as it is.
        /// </summary>
        public static Uri Append(this Uri uri, QueryParameters parameters)
        {
            if (parameters == null || !parameters.Any())
            {
                return uri;
            }

            var builder = new UriBuilder(uri);
            var query = builder.Query.TrimStart('?');
            builder.Query = (query.Length > 0 ? query + "&" : "") + parameters;
            return builder.Uri;
        }

        /// <summary>
        /// Appends page, size and sort (for example sort=name+,updatedDate-) to the query; no
        /// paging, or an empty one, leaves the Uri as it is.
        /// </summary>
        public static Uri Append<TSortableProperty>(this Uri uri, PagingDto<TSortableProperty> paging)
            where TSortableProperty : struct, IConvertible
        {
            if (paging == null || paging.IsEmpty)
            {
                return uri;
            }

            var parameters = new QueryParameters
            {
                { "page", paging.Page },
                { "size", paging.Size }
            };
            if (paging.Sorting.Any())
            {
                parameters.Add("sort", paging.Sort);
            }

            return uri.Append(parameters);
        }
    }
}
