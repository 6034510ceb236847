/*
 * Exception carrying a node that was found deleted: the NodeResponseDto constructor stores that
 * node and takes its message from the localized CommonRes resource, while the message-based
 * constructors leave Node null.
 */
using System;
using System.Runtime.Serialization;
using FileService.Contract.Dtos;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Services
{
    [Serializable]
    public class NodeIsDeletedException : Exception
    {
        /// <summary>
        /// Set only by the NodeResponseDto constructor.
        /// </summary>
        public NodeResponseDto Node { get; private set; }

        public NodeIsDeletedException(NodeResponseDto node)
            : base(CommonRes.NodeIsDeletedExceptionMessage)
        {
            Node = node;
        }

        public NodeIsDeletedException(string message) : base(message)
        {
        }

        public NodeIsDeletedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected NodeIsDeletedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
