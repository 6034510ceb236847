/*
 * Creates a new project with the default schema size and one default schema, wraps it in a project
 * view model built from the supplied designers, firmware and user context, and stamps the project
 * with a checksum of its saved XML. The default schema comes from the nested
 * CreateDefaultSchemaCommandHandler, which only builds the schema; adding it to Project.Schemas is
 * done here.
 */
using System.Collections.Generic;
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.IO;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectManagement
{
    public class CreateProjectCommandParameters(
        List<SchemaDesignerViewModel> schemaDesigners,
        FirmwareViewModel firmware,
        IUserContext userContext)
    {
        public List<SchemaDesignerViewModel> SchemaDesigners { get; set; } = schemaDesigners;
        public FirmwareViewModel Firmware { get; set; } = firmware;
        public IUserContext UserContext { get; } = userContext;
    }

    public class CreateProjectCommandHandler(CreateProjectCommandParameters prms)
        : Command<ProjectViewModel>
    {
        private readonly CreateProjectCommandParameters _commandParameters = prms;

        public override void Execute()
        {
            var project = new Project();
            SetDefaultSchemaSizeAndLayout(project);
            AddDefaultSchemaToProjectCommand(project);

            var projectVm = new ProjectViewModel(_commandParameters.SchemaDesigners, project,
                _commandParameters.Firmware, _commandParameters.UserContext);

            // The checksum is computed last, from the XML of the project after the size and
            // default schema are set, so it covers both.
            var xml = ProjectSaver.GetProjectXml(project);
            project.CheckSum = ProjectLoader.CalculateChecksum(xml.ToString());

            Result = projectVm;
        }

        private void SetDefaultSchemaSizeAndLayout(Project project)
        {
            project.SchemaSize = SchemaSize.DefaultSchemaSize;
        }

        private void AddDefaultSchemaToProjectCommand(Project project)
        {
            var schema = ExecuteCommand(new CreateDefaultSchemaCommandHandler(new CreateDefaultSchemaCommand { Project = project }));
                    project.Schemas.Add(schema);
        }
    }
}
