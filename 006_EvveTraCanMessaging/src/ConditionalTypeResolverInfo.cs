/*
 * Pairs a resolver instance with the full name of the assembly its parameter group type came from,
 * so ParameterGroupResolveInfo can order resolvers by Priority within that assembly.
 */
namespace EvveTra.Can.Messaging
{
    public class ConditionalTypeResolverInfo
    {
        public IConditionalParameterGroupTypeResolver ConditionalTypeResolver { get; set; }

        public string AssemblyName { get; set; }

        public ConditionalTypeResolverInfo(IConditionalParameterGroupTypeResolver conditionalTypeResolver, string assemblyName)
        {
            ConditionalTypeResolver = conditionalTypeResolver;
            AssemblyName = assemblyName;
        }
    }
}
