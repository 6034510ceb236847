namespace EvveTra.Studio.ViewModels.Attributes
{
    using System;
    using System.Linq;

    /// <summary>
    /// Describes additional info about preferences
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PreferencePropertyAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the NameResourceString
        /// </summary>
        public string NameResourceString { get; set; }

        /// <summary>
        /// Gets or sets the GroupResourceString
        /// </summary>
        public string GroupResourceString { get; set; }

        /// <summary>
        /// All types of resource containers in which to look after self descriptive localized strings for the properties in a viewmodel
        /// </summary>
        public Type[] ResourceContainerTypes { get; set; }

        /// <summary>
        /// For compatibility
        /// </summary>
        public Type ResourceContainerType
        {
            // Returns null for an empty array and throws if more than one type is set or the array
            // is null.
            get => ResourceContainerTypes.SingleOrDefault();
            // Replaces the whole array with one entry, even when the value is null.
            set => ResourceContainerTypes = new[] { value };
        }
    }
}
