/*
 * Finds component properties across all schemas of the project whose Info.ExpressionString is
 * exactly "FALSE" but whose value differs from the default. The comparison is ordinal and
 * case-sensitive. The filter is deferred, so it reads property values only when the result is
 * enumerated. Each Value must be non-null for Equals to run. The result class defaults to an empty
 * array, so the collection is never null unless explicitly reassigned.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EvveTra.Studio.Commands
{
    public class ValidateProjectComponentsCommand : Command<ValidateProjectComponentsCommand.ValidationResult>
    {
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            Result = new ValidationResult
            {
                ChangedInvisibleProperties = GetChangedInvisibleProperties()
            };
        }

        private IEnumerable<PropertyViewModel> GetChangedInvisibleProperties()
        {
            var allProperties = Project.Schemas.SelectMany(s=>s.SchemaNodes.OfType<ComponentNodeViewModel>().SelectMany(x=>x.Properties));
            return allProperties
                .Where(x => x.Info.ExpressionString == "FALSE" && !x.Value.Equals(x.Info.DefaultValue));
        }

        public class ValidationResult
        {
            public IEnumerable<PropertyViewModel> ChangedInvisibleProperties { get; set; }

            public ValidationResult()
            {
                ChangedInvisibleProperties = Array.Empty<PropertyViewModel>();
            }

        }
    }
}
