/*
 * XAML markup extension that supplies the values of an enum type as an array for use as a binding
 * source. EnumType accepts an enum or a nullable enum and rejects other types when set.
 * ProvideValue throws if no type was given.
 */
using System;
using System.Windows.Markup;

namespace EvveTra.Studio.HelpClasses
{
    public class EnumBindingSourceExtension : MarkupExtension
    {
        #region Private/Protected Fields
        private Type _enumType;
        #endregion

        #region Public Properties
        public Type EnumType
        {
            get => _enumType;
            set
            {
                if (value != _enumType)
                {
                    if (null != value)
                    {
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (!enumType.IsEnum)
                            throw new ArgumentException("Type must be for an Enum.");
                    }

                    _enumType = value;
                }
            }
        }
        #endregion

        #region Construction
        public EnumBindingSourceExtension()
        { }

        public EnumBindingSourceExtension(Type enumType)
        {
            EnumType = enumType;
        }
        #endregion

        #region MarkupExtension Implementation
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == _enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            Type actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
            Array enumValues = Enum.GetValues(actualEnumType);

            if (actualEnumType == _enumType)
                return enumValues;

            // For a nullable enum, the array gets one extra leading slot. Because its element type
            // is the enum itself, that slot holds the enum's zero value rather than null. For
            // example, values A and B give an array of length three with the default value first.
            Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
        #endregion
    }
}
