/*
 * Pairs a file service node with the change action applied to it.
 */
using System;
using FileService.Contract.Dtos;

namespace EvveTra.Studio.Services
{
    public class NodeChangedEventArgs
    {
        public NodeResponseDto Node { get; set; }
        public NodeChangedAction Action { get; set; }
    }
}
