/*
 * Exception for a node permission failure: the parameterless constructor takes its message from
 * the localized CommonRes resource, while the others pass a caller message, an inner exception or
 * serialization data straight to the Exception base constructors.
 */
using System;
using System.Runtime.Serialization;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Services
{
    [Serializable]
    class InsufficientNodePermissionException : Exception
    {
        public InsufficientNodePermissionException() 
        : base(CommonRes.InsufficientNodePermissionExceptionMessage)
        {
        }

        public InsufficientNodePermissionException(string message) : base(message)
        {
        }

        public InsufficientNodePermissionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InsufficientNodePermissionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
