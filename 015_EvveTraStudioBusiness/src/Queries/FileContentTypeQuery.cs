/*
 * Maps a file path to a content type by its extension. Only .bin and .xml are known, and any other
 * extension throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Business.Queries
{
    public class FileContentTypeQuery : Query<string>
    {
        /// <summary>
        /// The default string comparer is case-sensitive, so "firmware.XML" finds no entry and
        /// throws.
        /// </summary>
        static readonly Dictionary<string, string> ContentTypeByExtension = new Dictionary<string, string>
        {
            { ".bin", "application/octet-stream" },
            { ".xml", "text/xml" }
        };

        public string FilePath { get; set; }

        public override void Execute()
        {
            string extension = Path.GetExtension(this.FilePath);
            // Also taken when FilePath is null or has no extension, since GetExtension then
            // returns null or empty.
            if (string.IsNullOrEmpty(extension))
                throw new Exception("Could not determine file extension for the file " + this.FilePath);

            string contentType;
            if (!ContentTypeByExtension.TryGetValue(extension, out contentType))
                throw new Exception("Could not determine content type for the file " + this.FilePath);

            this.Result = contentType;
        }
    }
}
