/*
 * Holds one value of a DataType in the form that type accepts. Every assignment goes through
 * DataType.ConvertValue, and a new instance starts from a default chosen by the type. For numeric
 * types with ForcePercentageInput, setting Percentage also sets Value.
 */
using System;
using System.Linq;

namespace EvveTra.Studio.Model
{
    public class Data : ICloneable
    {
        private object _value;
        private double _percentage;

        public DataType DataType { get; private set; }

        /// <summary>
        /// Dynamic-length types report the size of the current value, so a 5-byte value gives 40
        /// bits.
        /// </summary>
        public int NrBits => !DataType.IsDynamicLength 
            ? DataType.NrBits 
            : DataType.GetByteCount(_value) * 8;

        public object Value
        {
            get { return _value; }
            set
            {
                var d = DataType.ConvertValue(value);
                if (d == null) throw new ArgumentException("Value was not in the right input format.");
                _value = d;
            }
        }

        public double Percentage
        {
            get { return _percentage; }
            // The percentage is always stored, but it sets Value only for numeric types with
            // ForcePercentageInput, as round((Max - Min) * p / 100 + Min). With Min -100, Max 100
            // and p of 50, that is round(200 * 0.5 - 100) = 0.
            set
            {
                _percentage = value;
                NumericType type = DataType as NumericType;
                if (type == null || !type.ForcePercentageInput)
                    return;
                
                long difference = type.MaxValue - type.MinValue;
                long result = (long)Math.Round(difference * (value / 100)  + type.MinValue);
                Value = result;
            }
        }

        public Data(DataType dataType)
        {
            DataType = dataType;
            SetDefaultValue();
        }

        /// <summary>
        /// Types that are neither numeric nor string get no default, so their Value stays null
        /// until it is assigned.
        /// </summary>
        private void SetDefaultValue()
        {
            var numericType = (DataType as NumericType);
            if (numericType != null)
            {
                SetDefaultNumericValue(numericType);
            }
            else if (DataType is StringType || DataType is StringUTF16LEType)
            {
                Value = String.Empty;
            }
        }

        /// <summary>
        /// Unconstrained and interval types start at MinValue. Set-constrained types start at the
        /// first set key, or at MinValue when the set is empty.
        /// </summary>
        private void SetDefaultNumericValue(NumericType numericType)
        {
            var constraint = numericType.ConstraintType;

            switch (constraint)
            {
                case Constraint.None:
                case Constraint.Interval:
                    Value = numericType.MinValue;

                    if (numericType.ForcePercentageInput)
                    {
                        Percentage = numericType.ConvertValueToPercentage(numericType.MinValue);
                    }
                    break;
                case Constraint.Set:
                    Value = numericType.SetValues.Any() ? numericType.SetValues.First().Key : numericType.MinValue;
                    break;
            }
        }

        public bool Validate(object value)
        {
            return DataType.Validate(value);
        }

        /// <summary>
        /// Percentage is assigned after Value, so for forced-percentage types the copied percentage
        /// sets the final Value.
        /// </summary>
        public object Clone()
        {
            return new Data((DataType)DataType.Clone())
            {
                Value = Value,
                Percentage = Percentage
            };

        }

    }
}
