/*
 * Carries the options for one file browser request: browser type, initial node, extension filters
 * and, for saves, the content to write.
 */
using System;
using System.Collections.Generic;

namespace EvveTra.Studio.ViewModels
{
    public class FileBrowserSettings
    {
        /// <summary>
        /// The same list instance lives for the object's lifetime, so Extensions never returns
        /// null.
        /// </summary>
        private readonly List<string> _extensions = new List<string>();

        public Guid? InitialNodeId { get; set; }

        public IEnumerable<string> Extensions
        {
            get { return _extensions; }
            // Replaces the filters in place; assigning null just clears them.
            set
            {
                _extensions.Clear();
                if (value != null) _extensions.AddRange(value);
            }
        }

        public FileBrowserType Type { get; set; }

        public string InitialNodeName { get; set; }

        public string InitialNodeExtension { get; set; }

        public byte[] ContentToSave { get; internal set; }

        public void AddExtensionFilter(string extension)
        {
            _extensions.Add(extension);
        }

        public void AddExtensionFilter(IEnumerable<string> extensions)
        {
            _extensions.AddRange(extensions);
        }
    }
}
