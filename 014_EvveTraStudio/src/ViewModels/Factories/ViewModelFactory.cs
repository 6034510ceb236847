/*
 * Maps model types to the view models that present them, and builds those view models on request.
 * The static constructor scans this assembly once for non-generic ViewModelBase subclasses that
 * carry a ViewModelAttribute. It records each one with its inheritance depth and a factory
 * instance, keyed by the attribute's ModelType. Create looks up the runtime type of a model, falls
 * back to any registered base type or interface, and hands the model to the chosen entry's
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EvveTra.Studio.ViewModels.Attributes;

namespace EvveTra.Studio.ViewModels.Factories
{
    public abstract class ViewModelFactory
    {
        #region Data members

        /// <summary>
        /// Contains all of the view model types that have been registered and can be used
        /// </summary>
        public static readonly Dictionary<Type, ViewModelTypeInfo> ViewModelLookup;

        #endregion









        #region Constructors

        #region Static constructor

        /// <summary>
        /// Runs once before the class is first used. An exception thrown here surfaces as a
        /// TypeInitializationException, and the factory then stays unusable for the rest of the app
        /// domain.
        /// </summary>
        static ViewModelFactory()
        {
            // Initialize the view model lookup dictionary
            ViewModelLookup = new Dictionary<Type, ViewModelTypeInfo>();

            // Iterate through all of the types in the assembly
            IEnumerable<Type> types = typeof(ViewModelFactory)
                .Assembly
                .GetTypes()
                .Where(type => typeof(ViewModelBase).IsAssignableFrom(type) && !type.IsGenericType);

            RegisterViewModelTypes(ViewModelLookup, types);
        }

        #endregion









        #region Support structures

        /// <summary>
        /// Registration record for one view model type: its attribute, the view model Type, its
        /// distance from ViewModelBase and the factory that builds it.
        /// </summary>
        public class ViewModelTypeInfo
        {
            #region Data members

            /// <summary>
            /// Set during registration after construction, either to the attribute's own factory or
            /// to a GenericViewModelFactory closed over the view model type.
            /// </summary>
            public ViewModelFactory FactoryInstance;

            #endregion









            #region Constructors

            public ViewModelTypeInfo(ViewModelAttribute attribute, Type type, int depth)
            {
                this.Attribute = attribute;
                this.Type = type;
                this.Depth = depth;
            }

            #endregion









            #region Properties

            public ViewModelAttribute Attribute { get; private set; }

            public Type Type { get; private set; }

            public int Depth { get; private set; }

            #endregion
        }

        #endregion

        #endregion









        #region Registration









        private static void RegisterViewModelTypes(IDictionary<Type, ViewModelTypeInfo> collection, IEnumerable<Type> types)
        {
            foreach (Type type in types)
            {
                // Get the custom attributes
                object[] attributes = type.GetCustomAttributes(true);

                // Take the last one that is of type ViewModelAttribute
                ViewModelAttribute viewModelAttribute = attributes
                    .Cast<Attribute>()
                    .Where(a => a is ViewModelAttribute)
                    .Cast<ViewModelAttribute>()
                    .LastOrDefault();

                // Types without the attribute are never registered, so Create cannot produce them.
                if (viewModelAttribute == null)
                {
                    continue;
                }

                // Get the type depth
                int typeDepth = GetTypeDepth(type, typeof(ViewModelBase));

                // Create the ViewModelTypeInfo
                var viewModelTypeInfo = new ViewModelTypeInfo(viewModelAttribute, type, typeDepth);
                // A custom factory type needs a public parameterless constructor for
                // Activator.CreateInstance to succeed.
                if (viewModelTypeInfo.Attribute.Factory != null)
                {
                    viewModelTypeInfo.FactoryInstance = Activator.CreateInstance(viewModelTypeInfo.Attribute.Factory) as ViewModelFactory;
                }
                else
                {
                    Type genericBaseFactoryType = typeof(GenericViewModelFactory<>);
                    // For a view model type V this gives GenericViewModelFactory<V>, which passes
                    // the model to V's constructor.
                    Type genericFactoryType = genericBaseFactoryType.MakeGenericType(viewModelTypeInfo.Type);
                    viewModelTypeInfo.FactoryInstance = Activator.CreateInstance(genericFactoryType) as ViewModelFactory;
                }

                // Also reached when the attribute's factory type does not derive from
                // ViewModelFactory, because the as cast then yields null.
                if (viewModelTypeInfo.FactoryInstance == null)
                {
                    throw new ApplicationException(string.Format(
                        "Could not instantiate the view model factory for the model type {0}", viewModelTypeInfo.Type.Name));
                }

                // Make sure we haven't already registered the view model
                if (!ViewModelLookup.ContainsKey(viewModelTypeInfo.Attribute.ModelType))
                {
                    // Add the view model type info to the dictionary
                    ViewModelLookup.Add(viewModelTypeInfo.Attribute.ModelType, viewModelTypeInfo);
                }
            }
        }

        /// <summary>
        /// Counts BaseType steps from type up to referenceType. A class deriving directly from
        /// ViewModelBase gives 1, a class deriving from that gives 2, and ViewModelBase itself
        /// gives 0.
        /// </summary>
        private static int GetTypeDepth(Type type, Type referenceType)
        {
            // This check ensures the loop below reaches referenceType instead of walking past
            // object to a null BaseType.
            if (!referenceType.IsAssignableFrom(type))
            {
                throw new ApplicationException("Provided reference type is not assignable from the provided type.");
            }

            int depth = 0;
            Type currentType = type;
            while (currentType != referenceType)
            {
                currentType = currentType.BaseType;
                depth++;
            }
            return depth;
        }

        #endregion









        #region Creation









        /// <summary>
        /// Resolves and builds the view model for a model instance; a null input throws on GetType
        /// before any lookup.
        /// </summary>
        public static ViewModelBase Create(object input)
        {
            Type modelType = input.GetType();
            ViewModelTypeInfo viewModelTypeInfo = null;
            
            // First try to get the view model for the type if it exists
            if (ViewModelLookup.ContainsKey(modelType))
            {
                // An exact match wins even if a deeper view model is registered for a base type.
                // Otherwise every registered key assignable from the model type is a candidate,
                // and the entry whose view model has the greatest Depth is used. For example, with
                // candidates of depth 1 and 2, depth 2 wins; ties fall to the dictionary's
                // enumeration order.
                viewModelTypeInfo = ViewModelLookup[modelType];
            }
            else if (ViewModelLookup.Keys.Any(t => t.IsAssignableFrom(modelType)))
            {
                // Return the most-derived factory
                viewModelTypeInfo =
                    ViewModelLookup.Where(kvp => kvp.Key.IsAssignableFrom(modelType)).OrderByDescending(kvp => kvp.Value.Depth).First().Value;
            }


            // Reached when neither the exact type nor any registered base type or interface
            // matches.
            if (viewModelTypeInfo == null)
            {
                throw new ApplicationException(string.Format("No view model has been registered for the model {0}.", modelType));
            }

            var viewModel = viewModelTypeInfo.FactoryInstance.CreateViewModel(input);

            return viewModel;
        }

        /// <summary>
        /// Implemented per view model type; receives the model exactly as it was passed to Create.
        /// </summary>
        public abstract ViewModelBase CreateViewModel(object model);

        #endregion
    }
}
