namespace EvveTra.Studio.ViewModels.Attributes
{
    using System;
    using EvveTra.Studio.ViewModels.Factories;

    /// <summary>
    /// Attribute that specifies the model type of this viewmodel and optionally provides a factory class
    /// that'll handle the creation of this viewmodel.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewModelAttribute : Attribute
    {
        /// <summary>
        /// Stays null until Factory is set. The setter accepts nothing else.
        /// </summary>
        private Type factory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelAttribute"/> class.
        /// </summary>
        /// <param name="modelType">The type of the model being represented by the viewmodel</param>
        public ViewModelAttribute(Type modelType)
        {
            ModelType = modelType;
        }

        /// <summary>
        /// Gets the Model
        /// </summary>
        public Type ModelType { get; private set; }

        /// <summary>
        /// Gets the type of the factory used when creating this viewmodel
        /// </summary>
        public Type Factory
        {
            get { return factory; }
            set
            {
                // Only ViewModelFactory or a subclass passes. IsAssignableFrom(null) is false, so
                // null also throws, and the factory cannot be cleared once set.
                if (!typeof(ViewModelFactory).IsAssignableFrom(value))
                {
                    throw new ArgumentException("The factory must inherit from ViewModelFactory.");
                }

                factory = value;
            }
        }
    }
}
