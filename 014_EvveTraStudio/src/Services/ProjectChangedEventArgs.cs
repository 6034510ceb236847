/*
 * Event data pairing a project-change action with the affected project and an error flag.
 */
using EvveTra.Studio.Model;
using System;

namespace EvveTra.Studio.Services
{
    public class ProjectChangedEventArgs : EventArgs
    {
        public ProjectChangedAction Action { get; set; }
        public Project Project { get; set; }
        public bool HasErrors { get; set; }
    }
}
