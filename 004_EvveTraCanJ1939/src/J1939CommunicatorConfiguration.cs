using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Threading;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Holds the transport handlers shared by communicators, keeping at most one handler per
    /// concrete type.
    /// </summary>
    public class J1939CommunicatorConfiguration
    {
        readonly List<IParameterGroupTransportHandler> _transportHandlers = new List<IParameterGroupTransportHandler>();
        readonly ReaderWriterLockSlim _listLock = new ReaderWriterLockSlim();

        public bool KeepCanAdapterOpen { get; set; }

        public IParameterGroupFactory ParameterGroupFactory { get; private set; }

        /// <summary>
        /// Returns a snapshot copy taken under the read lock, so callers can enumerate while
        /// handlers are added or removed.
        /// </summary>
        public IEnumerable<IParameterGroupTransportHandler> ParameterGroupTransportHandlers => _listLock.DoRead(() => _transportHandlers.ToArray());

        public J1939CommunicatorConfiguration(IParameterGroupFactory parameterGroupFactory)
        {
            ParameterGroupFactory = parameterGroupFactory;
        }

        public void AddTransportHandler(IParameterGroupTransportHandler handler)
        {
            // Matching is by exact runtime type, so adding a second handler of the same type
            // replaces the first.
            var existingHandler = GetTransportHandlerByType(handler.GetType());
            if (existingHandler != null)
                RemoveTransportHandler(existingHandler);

            _listLock.DoWrite(() => _transportHandlers.Add(handler));
        }

        public void RemoveTransportHandler(IParameterGroupTransportHandler handler)
        {
            _listLock.DoWrite(() => _transportHandlers.RemoveAll(h => h == handler));
        }

        public IParameterGroupTransportHandler GetTransportHandlerByType(Type handlerType)
            => _listLock.DoRead(() => _transportHandlers.FirstOrDefault(h => h.GetType() == handlerType));

    }
}
