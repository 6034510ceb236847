/*
 * Adapts a delegate into the handler that answers requests for a PGN. Handle returns whatever
 * groups the delegate yields for the requested PGN and the requesting group.
 */
using EvveTra.Can.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// Handles PGN requests made against the controller.
    /// </summary>
    public class GenericParameterGroupRequestHandler : IParameterGroupRequestHandler
    {
        private readonly Func<int, IParameterGroup, IEnumerable<IParameterGroup>> _action;
        private IParameterGroupRequestHandlerHost _host;

        public bool IsInitialized => _host != null;

        public GenericParameterGroupRequestHandler(Func<int, IParameterGroup, IEnumerable<IParameterGroup>> action)
        {
            _action = action;
        }

        /// <summary>
        /// Wraps a delegate that gives one group: null becomes an empty sequence, and any other
        /// result becomes a one-item list. Handle therefore gets no null back from this form.
        /// </summary>
        public GenericParameterGroupRequestHandler(Func<int, IParameterGroup, IParameterGroup> action) : this((pgn, requestSource) =>
        {
            var pg = action(pgn, requestSource);

            if (pg == null)
            {
                return Enumerable.Empty<IParameterGroup>();
            }

            return new List<IParameterGroup> { pg };
        })
        {
        }

        public IEnumerable<IParameterGroup> Handle(int requestedPgn, IParameterGroup requestSource)
        {
            // The delegate runs on every call; the stored host plays no part in the answer.
            return _action(requestedPgn, requestSource);
        }

        public void Initialize(IParameterGroupRequestHandlerHost host)
        {
            _host = host;
        }
    }
}
