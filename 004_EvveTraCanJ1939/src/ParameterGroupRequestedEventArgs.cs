/*
 * Carries one request for a PGN to its handlers, which add reply parameter groups to a shared
 * list. Responses exposes that list directly, so it shows every response added so far, in the
 * order added.
 */
using System;
using System.Collections.Generic;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    public class ParameterGroupRequestedEventArgs : EventArgs
    {
        public IParameterGroup RequestSource { get; }
        public int RequestedPgn { get; }
        public IEnumerable<IParameterGroup> Responses => _responses;

        private readonly List<IParameterGroup> _responses = new List<IParameterGroup>();

        public ParameterGroupRequestedEventArgs(int requestedPgn, IParameterGroup requestSource)
        {
            RequestedPgn = requestedPgn;
            RequestSource = requestSource;
        }

        public void AddResponse(IParameterGroup parameterGroup)
        {
            _responses.Add(parameterGroup);
        }
    }
}
