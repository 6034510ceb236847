/*
 * The root of the exported channel document. It holds a netlist checksum, the application version,
 * the project file name and the units. FileFormatVersion is static and gives the version used in
 * the schema file name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvveTra.Studio.Features.Export.Models
{
    [Serializable]
    public class ChannelExport
    {
        [JsonProperty]
        public static string FileFormatVersion => "1.0.0";
        public uint NetlistChecksum { get; set; }
        public string SourceApplicationVersion { get; set; }
        public string SourceApplicationReference { get; set; }

        public IEnumerable<Unit> Units { get; set; }
    }
}
