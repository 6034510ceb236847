/*
 * Maps PGNs to parameter group types and builds populated instances from CAN frames or
 * identifiers. Registration through AddAssembly or AddType fills _pgnDatabase with one
 * ParameterGroupResolveInfo per PGN, which holds the registered types, a default type and ordered
 * conditional resolvers. Create looks up the identifier's PGN, asks those resolvers in order,
 * falls back to the default type, and returns a GenericPgn with the raw bytes when no type comes
 * out. Subclasses supply identifier parsing, single-frame lookup and PGN names, so types must be
 * registered before Create can return anything but GenericPgn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.Messaging
{
    public abstract class AttributeParameterGroupFactory : IParameterGroupFactory
    {
        /// <summary>
        /// Used only to report a resolver that returned a type not registered for the PGN.
        /// </summary>
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<AttributeParameterGroupFactory>();

        /// <summary>
        /// Keyed by PGN; entries build up across every AddAssembly and AddType call and are never
        /// removed, so a PGN registered twice keeps both types.
        /// </summary>
        private readonly Dictionary<int, ParameterGroupResolveInfo> _pgnDatabase =
            new Dictionary<int, ParameterGroupResolveInfo>();

        /// <summary>
        ///     Looks for types that are decorated with PgnAttributes, and as a consequence
        ///     registeres associated Pgn
        /// </summary>
        /// <param name="assembly"></param>
        public void AddAssembly(Assembly assembly)
        {
            // The attribute is looked up with inherit true, so a class whose base carries the
            // attribute is registered for the base's PGNs too.
            var types = GetTypesWithParameterGroupAttribute(assembly);

            // Resolvers are instantiated once per call, only from this same assembly, and need a
            // parameterless constructor; a resolver named in an attribute but living elsewhere
            // makes First below throw InvalidOperationException.
            var resolvers = GetResolvers(assembly);
            foreach (var kvp in types)
            {
                // A type listing several PGNs must accept SetPgn, because Create sets the received
                // PGN on the instance; for example an attribute range 100 to 102 yields three PGNs
                // and needs IMultiplePgnSupport.
                if (kvp.Value.Pgns.Count() > 1 && !typeof(IMultiplePgnSupport).IsAssignableFrom(kvp.Key))
                {
                    throw new ApplicationException("If a range is specified in the ParameterGroupAttribute the target class must implement IMultiplePgnSupport");
                }

                foreach (var pgn in kvp.Value.Pgns)
                {
                    IConditionalParameterGroupTypeResolver resolver = null;
                    if (kvp.Value.ConditionalParameterGroupTypeResolver != null)
                    {
                        resolver = resolvers.First(r => r.GetType() == kvp.Value.ConditionalParameterGroupTypeResolver);
                    }

                    // A null resolver sends the type down the default-type path of AddType.
                    AddType(pgn, kvp.Key, resolver);
                }
            }
        }

        public void AddType(int pgn, Type parameterGroupType)
        {
            // Throws ArgumentException before any entry is created, so an invalid type leaves no
            // empty PGN entry.
            var info = GetOrCreateTypeInfo(pgn, parameterGroupType);
            // Without a resolver the type becomes the PGN's default, replacing an earlier default
            // with a logged warning; registering the same type again does nothing.
            info.RegisterType(parameterGroupType);
        }

        public void AddType(int pgn, Type parameterGroupType, IConditionalParameterGroupTypeResolver conditionalTypeResolver)
        {
            if (conditionalTypeResolver == null)
            {
                AddType(pgn, parameterGroupType);
                return;
            }

            // The assembly name groups resolvers so ParameterGroupResolveInfo orders them by
            // Priority within each assembly.
            var assemblyName = parameterGroupType.Assembly.FullName;
            var info = GetOrCreateTypeInfo(pgn, parameterGroupType);
            info.RegisterType(parameterGroupType, new ConditionalTypeResolverInfo(conditionalTypeResolver, assemblyName));
        }

        private ParameterGroupResolveInfo GetOrCreateTypeInfo(int pgn, Type type)
        {
            if (!typeof (IParameterGroup).IsAssignableFrom(type))
            {
                throw new ArgumentException("The given type does must implement IParameterGroup");
            }

            ParameterGroupResolveInfo info;
            if (!_pgnDatabase.ContainsKey(pgn))
            {
                info = new ParameterGroupResolveInfo
                {
                    Pgn = pgn
                };
                _pgnDatabase.Add(pgn, info);
            }
            else
            {
                info = _pgnDatabase[pgn];
            }

            return info;
        }

        public T Create<T>(IIdentifier id, byte[] data, DateTime timestamp) where T : IParameterGroup
        {
            // The cast goes through object so any IParameterGroup can be cast to T; a GenericPgn
            // returned for an unknown PGN throws InvalidCastException here.
            return (T)(object)Create(id, data, timestamp);
        }

        /// <summary>
        ///     Creates a ParameterGroup instance from the pgn contained in the identifier,
        ///     and populates it with the given data.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public IParameterGroup Create(IIdentifier id, byte[] data, DateTime timestamp)
        {
            var pgn = (id.Pgn);

            var info = _pgnDatabase.ContainsKey(pgn) ? _pgnDatabase[pgn] : null;
            // No entry, a declining resolver set with no default, or a resolver returning an
            // unregistered type all give null here and end in the GenericPgn path.
            var type = info != null ? ResolveParameterGroupType(id, pgn, info, data) : null;

            IParameterGroup pg;
            if (type == null)
            {
                // The abstract lookups are only needed for unknown PGNs, to label and classify the
                // fallback instance.
                var name = GetPgnName(pgn);
                var isSingleFrame = GetIsSingleFrame(pgn);
                var unknown = new GenericPgn(id, isSingleFrame, name) {Timestamp = timestamp};
                unknown.SetData(data);
                return unknown;
            }

            // Activator needs a public parameterless constructor and throws MissingMethodException
            // otherwise.
            pg = Activator.CreateInstance(type) as IParameterGroup;
            if (pg == null)
            {
                throw new ArgumentException("The registered type does not implement IParameterGroup, type:" + type.FullName);
            }

            // A type registered for a range reports its first PGN until told otherwise; for a type
            // on 100 to 102 receiving 101, Pgn reads 100, so SetPgn(101) corrects it. Types
            // without IMultiplePgnSupport keep their own value.
            if (pg.Pgn != pgn)
            {
                var multiplePgnSupport = pg as IMultiplePgnSupport;
                multiplePgnSupport?.SetPgn(pgn);
            }

            // The identifier is parsed before the data, and any failure is wrapped together with
            // the partly populated instance so callers can see what was set.
            try
            {
                pg.ParseCanIdentifier(id.ToCanIdentifier());
                pg.Timestamp = timestamp;
                pg.SetData(data);
            }
            catch (Exception e)
            {
                throw new CreateParameterGroupException(pg.Pgn, "An error occured when population parametergroup " + pg.GetType().Name, e, pg);
            }

            return pg;
        }

        /// <summary>
        /// The first resolver returning a non-null type decides; an unregistered answer ends the
        /// search with null instead of trying later resolvers or the default. If all decline,
        /// DefaultType is returned, which is null when only conditional types were registered.
        /// </summary>
        private Type ResolveParameterGroupType(IIdentifier id, int pgn, ParameterGroupResolveInfo info, byte[] data)
        {
            var context = new ConditionalParameterGroupTypeResolverContext
            {
                SourceAddress = id.SourceAddress,
                DestinationAddress = id.DestinationAddress,
                Data = data,
                AvailableTypes = info.RegisteredTypes
            };

            foreach (var resolverInfo in info.ConditionalTypeResolvers)
            {
                var resolvedType = resolverInfo.ConditionalTypeResolver.Resolve(pgn, context);
                if (resolvedType == null) continue;

                if (!info.RegisteredTypes.Contains(resolvedType))
                {
                    _logger?.LogInformation($"Resolve type: {resolvedType.FullName} is was not registered for PNG: {pgn}, ensure that the {nameof(ParameterGroupAttribute)} is added to the ParameterGroup class");
                    return null;
                }

                return resolvedType;
            }

            return info.DefaultType;
        }

        /// <summary>
        /// Assembly.GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot
        /// be loaded, which aborts AddAssembly before anything is registered.
        /// </summary>
        private static Dictionary<Type, ParameterGroupAttribute> GetTypesWithParameterGroupAttribute(Assembly assembly)
        {
            var types = new Dictionary<Type, ParameterGroupAttribute>();
            foreach (var type in assembly.GetTypes())
            {
                var attribute = type.GetCustomAttribute<ParameterGroupAttribute>(true);
                if (attribute != null)
                {
                    types.Add(type, attribute);
                }
            }

            return types;
        }

        private static IEnumerable<IConditionalParameterGroupTypeResolver> GetResolvers(Assembly assembly)
        {
            var types = new List<IConditionalParameterGroupTypeResolver>();
            foreach (var type in assembly.GetTypes())
            {
                // Abstract types and interfaces are skipped since Activator cannot create them.
                if (typeof (IConditionalParameterGroupTypeResolver).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
                {
                    var resolver = (IConditionalParameterGroupTypeResolver) Activator.CreateInstance(type);
                    types.Add(resolver);
                }
            }

            // Sorted ascending by Priority; the list is already built, so each enumeration reuses
            // the same resolver instances.
            return types.OrderBy(r => r.Priority);
        }

        /// <summary>
        ///     Creates parameter group from a raw CAN frame
        /// </summary>
        /// <param name="canFrame"></param>
        /// <returns></returns>
        public IParameterGroup Create(CanFrame canFrame)
        {
            // The subclass turns the raw id into a protocol-specific identifier, from which Create
            // reads PGN and addresses.
            var id = CreateIdentifier(canFrame.Id, canFrame.IsExtended);
            return Create(id, canFrame.Data, canFrame.Timestamp);
        }

        /// <summary>
        /// These abstract members carry the protocol-specific parts; GetIsSingleFrame(int) and
        /// GetPgnName are used here only for unknown PGNs.
        /// </summary>
        public abstract IIdentifier CreateIdentifier(int canId, bool isExtended);

        public abstract bool GetIsSingleFrame(int pgn);

        public abstract bool GetIsSingleFrame(int canId, bool isExtended);

        public abstract string GetPgnName(int pgn);

    }
}
