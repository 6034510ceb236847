using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.Messaging
{
  /// <summary>
  /// Holds, for one pgn, the unconditional default type plus all conditional types and their
  /// resolvers.
  /// </summary>
  public class ParameterGroupResolveInfo
    {
        public int Pgn { get; set; }

        public Type DefaultType { get; private set; }

        public IEnumerable<Type> RegisteredTypes => _registeredTypes;

        public IEnumerable<ConditionalTypeResolverInfo> ConditionalTypeResolvers => _conditionalTypeResolvers;

        public void RegisterType(Type parameterGroupType)
        {
            // Re-registering the same type is a no-op in both overloads.
            if (_registeredTypes.Contains(parameterGroupType))
            {
                return;
            }

            // The last unconditional registration wins the default; earlier ones stay registered
            // and can still be resolved.
            if (DefaultType != null)
            {
                _logger?.LogWarning($"Found multiple implementations of pgn {Pgn} without a {nameof(IConditionalParameterGroupTypeResolver)}, type {DefaultType.FullName} will be replaced with {parameterGroupType.FullName}");
            }

            DefaultType = parameterGroupType;
            _registeredTypes.Add(parameterGroupType);
        }

        public void RegisterType(Type parameterGroupType, ConditionalTypeResolverInfo conflicResolver)
        {
            if (_registeredTypes.Contains(parameterGroupType))
            {
                return;
            }

            _registeredTypes.Add(parameterGroupType);
            // A resolver instance is kept once per resolver type, even if several types register
            // through it.
            if (_conditionalTypeResolvers.Any(c => c.ConditionalTypeResolver.GetType() == conflicResolver.ConditionalTypeResolver.GetType()))
            {
                return;
            }

            // Inserted before the first same-assembly resolver with lower priority; otherwise
            // after the last one of its assembly, or at the front when it is the first of its
            // assembly. Example: existing [A(1)] from one assembly and new B(3) from it gives
            // [B(3), A(1)], and so does [B(3)] and new A(1): higher values are asked first,
            // whichever type registers first.
            var index = _conditionalTypeResolvers.FindIndex(c => c.AssemblyName == conflicResolver.AssemblyName && c.ConditionalTypeResolver.Priority < conflicResolver.ConditionalTypeResolver.Priority);
            if (index != -1)
            {
                _conditionalTypeResolvers.Insert(index, conflicResolver);
                return;
            }

            _conditionalTypeResolvers.Insert(_conditionalTypeResolvers.FindLastIndex(c => c.AssemblyName == conflicResolver.AssemblyName) + 1, conflicResolver);
        }

        private readonly List<ConditionalTypeResolverInfo> _conditionalTypeResolvers = new List<ConditionalTypeResolverInfo>();

        private readonly List<Type> _registeredTypes = new List<Type>();
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<ParameterGroupResolveInfo>();
    }
}
