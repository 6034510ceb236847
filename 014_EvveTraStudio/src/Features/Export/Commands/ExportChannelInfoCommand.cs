using System.IO;
using Newtonsoft.Json;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.Export.Models;
using EvveTra.Studio.Features.Export.Queries;
using EvveTra.Studio.ViewModels;
using NJsonSchema;
using Newtonsoft.Json.Serialization;
using EvveTra.Studio.Commands;

namespace EvveTra.Studio.Features.Export.Commands
{
    public class ExportChannelInfoCommand : Command
    {

        private ChannelExport _content;

        public string Path { get; set; }
        public ProjectViewModel ProjectVm { get; set; }


        /// <summary>
        /// The schema file is written before the content file.
        /// </summary>
        public override void Execute()
        {
            GetContent();
            SaveToFile();
        }

        void GetContent()
        {

            var netListData = ExecuteCommand<NetListData>(new CreateNetListDataCommand {Project = ProjectVm.Project});

            _content = Query<ChannelExport>(new ChannelExportQuery
            {
                ProjectVm = ProjectVm,
                NetlistCheckSum = netListData.Checksum
            });
        }

        void SaveToFile()
        {
            SaveSchema();
            SaveContent();
        }

        void SaveContent()
        {
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            // The camel-case resolver writes names such as netlistChecksum, which may differ from
            // the property names in the schema generated from the type.
            var json = JsonConvert.SerializeObject(_content, jsonSerializerSettings);
            File.WriteAllText(Path, json);
        }

        void SaveSchema()
        {
            // "out.json" becomes "out.schema.v1.0.0.json". IndexOf finds the first ".json", so
            // "a.json.json" becomes "a.schema.v1.0.0.json".
            var jsonSchemaFileName =
                (Path.EndsWith(".json") ? Path.Substring(0, Path.IndexOf(".json")) : Path) +
                ".schema.v" + ChannelExport.FileFormatVersion + ".json";
            var schema = JsonSchema.FromType<ChannelExport>();
            schema.Description = "Schema definition for EvveTra Channels, version: " + ChannelExport.FileFormatVersion;
            schema.Title = "EvveTra Channel Info";
            File.WriteAllText(jsonSchemaFileName, schema.ToJson());
        }
    }
}
