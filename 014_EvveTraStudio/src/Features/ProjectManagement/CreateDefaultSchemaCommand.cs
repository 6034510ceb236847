/*
 * Builds a new schema named "Logic Schema" for a project without adding it to the project, and
 * returns it as the command result so the caller can add it.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using System.Linq;

namespace EvveTra.Studio.Features.ProjectManagement
{
    public class CreateDefaultSchemaCommand
    {
        public Project Project { get; set; } = null!;
    }

    public class CreateDefaultSchemaCommandHandler(CreateDefaultSchemaCommand command) : Command<Schema>
    {
        private Schema _defaultSchema = null!;

        public override void Execute()
        {
            CreateDefaultSchema();
            Result = _defaultSchema;
        }

        private void CreateDefaultSchema()
        {
            // Id and SortIndex continue past the current maxima: schemas with Ids 2 and 5 and
            // SortIndex 0 and 3 give Id 6 and SortIndex 4, while an empty project gives Id 1 and
            // SortIndex 0.
            var schemaId = command.Project.Schemas.Any() ? command.Project.Schemas.Max(schema => schema.Id) + 1 : 1;
            var schemaSortIndex = command.Project.Schemas.Any() ? command.Project.Schemas.Max(schema => schema.SortIndex) + 1 : 0;

            _defaultSchema = new Schema
            {
                Id = schemaId,
                SortIndex = schemaSortIndex,
                Name = "Logic Schema",
            };
        }
    }
}
