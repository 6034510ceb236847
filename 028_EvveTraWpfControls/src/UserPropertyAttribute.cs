using System;

namespace EvveTra.Wpf.Controls
{
    /// <summary>
    /// Marks a property that the PropertyGrid shows. The label is the resource string
    /// NameResourceString of ResourceContainerType, else Description, else the property's name;
    /// the group heading likewise from CategoryResourceString or Category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UserPropertyAttribute : Attribute
    {
        public string Description { get; set; }

        public string Category { get; set; }

        public bool IsReadOnly { get; set; }

        public string NameResourceString { get; set; }

        public string CategoryResourceString { get; set; }

        public Type ResourceContainerType { get; set; }

        public int SortOrder { get; set; }
    }
}
