/*
 * Thrown by WaitAll when throwOnFailure is set and any status is unsuccessful. It carries every
 * status of the batch, and its message defaults to empty.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace EvveTra.Can.J1939
{
   public  class ParameterGroupsResponseManagerValidationException : Exception
    {
        public ParameterGroupsResponseManagerValidationException(IEnumerable<ParameterGroupResponseStatus> statuses, string message = "") : base(message)
        {
            ResponseStatusList = statuses;
        }
        public IEnumerable<ParameterGroupResponseStatus> ResponseStatusList { get;  }
    }
}
