/*
 * Declares an exception whose constructors hand a message, and optionally a causing exception,
 * straight to Exception.
 */
namespace EvveTra.Switching.Services
{
    using System;

    public class ServiceExecutionException : Exception
    {
        public ServiceExecutionException(string message) : base(message) { }
        /// <summary>
        /// The cause is kept as InnerException.
        /// </summary>
        public ServiceExecutionException(string message, Exception innerException) : base(message, innerException) { }
    }
}
