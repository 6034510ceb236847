/*
 * Exports a project's channel information as camel-cased JSON and writes a JSON schema file next
 * to it. Execute first builds netlist data through a command and uses its checksum in a
 * ChannelExportQuery. The query result is kept in _content, and SaveContent later reads it, so
 * GetContent must run before SaveToFile. Path and ProjectVm must be set before Execute is called.
 */
using System.IO;
using Newtonsoft.Json;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.Export.Models;
using EvveTra.Studio.Features.Export.Queries;
using EvveTra.Studio.ViewModels;
using NJsonSchema;
using Newtonsoft.Json.Serialization;
using NJsonSchema.NewtonsoftJson.Generation;
using EvveTra.Studio.Commands;

namespace EvveTra.Studio.Features.Export.Commands
{
    public class ExportChannelInfoCommand : Command
    {

        private ChannelExport _content;

        /// <summary>
        /// The schema generator and the content serializer both use this one instance, so the
        /// property names in the schema match those in the exported file.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public string Path { get; set; }
        public ProjectViewModel ProjectVm { get; set; }


        public override void Execute()
        {
            GetContent();
            SaveToFile();
        }

        void GetContent()
        {

            // The netlist data is built only to get its checksum, which is stored in the export.
            var netListData = ExecuteCommand<NetListData>(new CreateNetListDataCommand {Project = ProjectVm.Project});

            _content = Query<ChannelExport>(new ChannelExportQuery
            {
                ProjectVm = ProjectVm,
                NetlistCheckSum = netListData.Checksum
            });
        }

        void SaveToFile()
        {
            // The schema is written first, so if writing it throws, no content file is written.
            SaveSchema();
            SaveContent();
        }

        void SaveContent()
        {
            // The schema is generated with the same settings, so it names the properties as
            // written here (netlistChecksum).
            var json = JsonConvert.SerializeObject(_content, _jsonSerializerSettings);
            File.WriteAllText(Path, json);
        }

        void SaveSchema()
        {
            // "out.json" becomes "out.schema.v1.0.0.json", beside it.
            var jsonSchemaFileName =
                (Path.EndsWith(".json") ? Path.Substring(0, Path.LastIndexOf(".json")) : Path) +
                ".schema.v" + ChannelExport.FileFormatVersion + ".json";
            var schema = JsonSchema.FromType<ChannelExport>(new NewtonsoftJsonSchemaGeneratorSettings { SerializerSettings = _jsonSerializerSettings });
            // The generator skips static members; the serializer writes the static format version.
            schema.Properties["fileFormatVersion"] = new JsonSchemaProperty { Type = JsonObjectType.String };
            schema.Description = "Schema definition for EvveTra Channels, version: " + ChannelExport.FileFormatVersion;
            schema.Title = "EvveTra Channel Info";
            File.WriteAllText(jsonSchemaFileName, schema.ToJson());
        }
    }
}
