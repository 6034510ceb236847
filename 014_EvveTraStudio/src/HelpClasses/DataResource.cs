/*
 * Freezable that holds one bindable object value, BindingTarget, which defaults to null, so it can
 * be declared in XAML resources and bound to. CreateInstanceCore builds the clone through GetType,
 * so copies of a subclass keep the subclass type. The sealed CloneCore only defers to the base
 * copy.
 */
using System;
using System.Windows;

namespace EvveTra.Studio.HelpClasses
{
    public class DataResource : Freezable
    {
        #region Construction
        public DataResource()
        { }
        #endregion

        #region Public properties

        public object BindingTarget
        {
            get => GetValue(BindingTargetProperty);
            set => SetValue(BindingTargetProperty, value);
        }
        #endregion

        #region Protected Members

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        protected sealed override void CloneCore(Freezable sourceFreezable)
        {
            base.CloneCore(sourceFreezable);
        }
        #endregion
        #region Dependency Properties and Events
        public static readonly DependencyProperty BindingTargetProperty =
            DependencyProperty.Register("BindingTarget", typeof(object), typeof(DataResource),
            new UIPropertyMetadata(null));
        #endregion
    }
}
