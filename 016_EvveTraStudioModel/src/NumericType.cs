/*
 * Defines integer data types of fixed bit width (1, 8, 16 and 32 bits) that validate input,
 * convert it to long and serialize it to bytes. The abstract base holds the value constraint,
 * which has a None, Interval or Set mode, MinValue and MaxValue bounds and a list of allowed keys.
 * Each subclass's Validate applies that constraint through ValidateRange after parsing the input
 * into its own CLR type. ConvertValue returns a boxed long or null, and GetBytes expects that long
 * back. Each Clone copies the bounds and the constraint, and makes deep copies of the set entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Semver;

namespace EvveTra.Studio.Model
{
	#region DataType

	public abstract class NumericType : DataType
	{
		Constraint constraintType;

		public abstract bool IsSigned {get;}
		public abstract long UnderlyingMinValue { get; }
		public abstract long UnderlyingMaxValue { get; }

		public abstract override object Clone();

		/// <summary>
		/// UnderlyingMinValue and UnderlyingMaxValue are abstract and are read here, before the
		/// derived constructor runs; this works because every override in this file returns a
		/// constant. The seeded set holds the single key 0, so switching to Set without editing
		/// SetValues accepts only 0.
		/// </summary>
		public NumericType(string name) : base(name)
		{
			MinValue = UnderlyingMinValue;
			MaxValue = UnderlyingMaxValue;
			SetValues = new List<SetValue>
			{
				new SetValue{Key = 0, Text = string.Empty,VisibilityExpression = string.Empty}
			};
		}

		/// <summary>
		/// Bounds passed here replace the full range set by the chained constructor, but the
		/// constraint mode is left as it was.
		/// </summary>
		public NumericType(string name, long minValue, long maxValue) : this(name)
		{
			MinValue = minValue;
			MaxValue = maxValue;
		}

		public Constraint ConstraintType
		{
			get {return constraintType;}
			// Choosing None resets the bounds to the type's full range, for example 0..255 for
			// UByteType. Interval and Set keep whatever bounds are stored, so assign MinValue and
			// MaxValue after choosing Interval, not before choosing None.
			set
			{
				switch(value)
				{
					case Constraint.None:
						MinValue = UnderlyingMinValue;
						MaxValue = UnderlyingMaxValue;
						break;
					case Constraint.Interval:
					case Constraint.Set:
						break;
				}
				constraintType = value;
			}
		}

		public List<SetValue> SetValues {get; set;}

		public long MaxValue { get; set; }

		public long MinValue { get; set; }

		public bool ForcePercentageInput { get; set; }

		/// <summary>
		/// None and Interval both check the inclusive bounds. Set checks key membership and falls
		/// back to the bounds only when the list is empty. An unknown enum value throws
		/// ApplicationException. Example: bounds 10..20 under Interval accept 10 and 20 but reject
		/// 21.
		/// </summary>
		protected bool ValidateRange(long value)
		{
			switch(ConstraintType)
			{
				case Constraint.None:
				case Constraint.Interval:
					return value >= MinValue && value <= MaxValue;
				case Constraint.Set:
					if(SetValues.Any())
						return SetValues.Any(sv => sv.Key == value);
					else
						return value >= MinValue && value <= MaxValue; // fallback to interval check if there are no items in the set
				default: throw new ApplicationException(string.Format("{0} is an unknown constraint type.", ConstraintType));
			}
		}

		/// <summary>
		/// Returns a boxed long when the subclass's Validate accepts the value, otherwise null.
		/// Convert.ToInt64 parses strings with the default integer style, so a subclass whose
		/// Validate accepts wider number formats overrides this method.
		/// </summary>
		public override object ConvertValue(object value)
		{
			if(Validate(value))
				return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			return null;
		}

		/// <summary>
		/// Maps value linearly onto 0..100 over MinValue..MaxValue. Example: bounds 0..200 and
		/// value 50 give 50/200*100 = 25. Values outside the bounds give results below 0 or above
		/// 100, and equal bounds make the double division return NaN or infinity instead of
		/// throwing.
		/// </summary>
		public double ConvertValueToPercentage(long value)
		{
			var rangeSize = MaxValue - MinValue;
			var percentageValue = (double)(value - MinValue)/rangeSize*100;
			return percentageValue;
		}

		/// <summary>
		/// Two numeric types count as equal when their bit width and signedness match, regardless
		/// of bounds, constraint or set values; a non-numeric argument gives false.
		/// </summary>
		public override bool Equals(DataType x, DataType y)
		{
			return x is NumericType && y is NumericType
				? ((NumericType) x).NrBits == ((NumericType) y).NrBits && ((NumericType) x).IsSigned == ((NumericType) y).IsSigned
				: false;
		}

		/// <summary>
		/// Combines the same two fields Equals compares: signed 8-bit gives 8^2 = 10, and unsigned
		/// 8-bit gives 8^3 = 11.
		/// </summary>
		public override int GetHashCode(DataType obj)
		{
			return obj is NumericType ? (((NumericType) obj).NrBits ^ (((NumericType) obj).IsSigned ? 2 : 3)).GetHashCode() : base.GetHashCode(obj);
		}

		public override bool IsDynamicLength => false;

		/// <summary>
		/// Rounds the bit width up to whole bytes: 1 bit gives 1 and 16 bits give 2.
		/// </summary>
		public override int GetByteCount(object o)
		{
			return (int) Math.Ceiling(NrBits/8.0);
		}
	}

	/// <summary>
	/// BitType is a special case of NumericType. Think of it like a UByteType but with a nrBits = 1, 
	/// so it's signed field returns true and min and max values are 0 and 1 always.
	/// </summary>
	public class BitType : NumericType
	{
		public BitType() : base("Bit") { }

		public override int NrBits => 1;

		public override bool IsSigned => true;
		/// <summary>
		/// Accepts "0" and "1" as well as any text bool.TryParse accepts, such as "true" or
		/// "False"; no range or set check is applied here.
		/// </summary>
		public override bool Validate(object value)
		{
			var stringValue = Convert.ToString(value);
			if (stringValue == "0")
				stringValue = bool.FalseString;
			else if (stringValue == "1")
				stringValue = bool.TrueString;
			Boolean t;
			return Boolean.TryParse(stringValue, out t);
		}

		/// <summary>
		/// "0" and "1" map directly, and other accepted text maps true to 1 and false to 0, always
		/// as a boxed long.
		/// </summary>
		public override object ConvertValue(object value)
		{
			if (!Validate(value))
				return null;
			var stringValue = Convert.ToString(value);
			if (stringValue == "0")
				return 0L;
			if (stringValue == "1")
				return 1L;
			return Boolean.Parse(stringValue) ? 1L : 0L;
		}


		/// <summary>
		/// The unboxing cast requires o to be a boxed long, as ConvertValue produces; any other
		/// boxed type throws InvalidCastException.
		/// </summary>
		public override byte[] GetBytes(object o)
		{
			return new[] { (byte) (long) o };
		}

		public override long UnderlyingMaxValue => 1;
		public override long UnderlyingMinValue => 0;

		public override object Clone()
		{
			return new BitType
			{
				MinValue = this.MinValue,
				MaxValue = this.MaxValue,
				ForcePercentageInput = this.ForcePercentageInput,
				ConstraintType = this.ConstraintType,
				SetValues = this.SetValues.Select(sv => (SetValue) sv.Clone()).ToList()
			};
		}
	}

	/// <summary>
	/// Unsigned byte has 8 bits of memory and has a value range of 0 - 255
	/// </summary>
	public class UByteType : NumericType
	{
		public UByteType() : base("Unsigned Byte") { }

		public override int NrBits => 8;

		public override bool IsSigned => false;

		/// <summary>
		/// Parsing into byte already rejects text outside 0..255, such as "-1" or "300", before the
		/// configured bounds or set are checked.
		/// </summary>
		public override bool Validate(object value)
		{
			byte result;
			return byte.TryParse(Convert.ToString(value), out result) && ValidateRange(result);
		}

		/// <summary>
		/// Convert.ToInt64 accepts any convertible numeric value or numeric string, and the byte
		/// cast keeps only the low 8 bits.
		/// </summary>
		public override byte[] GetBytes(object o)
		{
			return new[] {(byte) Convert.ToInt64(o)};
		}

		public override long UnderlyingMinValue => Convert.ToInt64(byte.MinValue);
		public override long UnderlyingMaxValue => Convert.ToInt64(byte.MaxValue);

		public override object Clone()
		{
			return new UByteType
			{
				MinValue = this.MinValue,
				MaxValue = this.MaxValue,
				ForcePercentageInput = this.ForcePercentageInput,
				ConstraintType = this.ConstraintType,
				SetValues = this.SetValues.Select(sv => (SetValue) sv.Clone()).ToList()
			};
		}
	}

	/// <summary>
	/// Byte (signed) has 8 bits of memory and has a value range of -128 - 127
	/// </summary>
	public class ByteType : NumericType
	{
		public ByteType() : base("Signed Byte") {}

		public override int NrBits => 8;

		public override bool IsSigned => true;

		public override bool Validate(object value)
		{
			sbyte result;
			return sbyte.TryParse(Convert.ToString(value), out result) && ValidateRange(result);
		}

		public override byte[] GetBytes(object o)
		{
			// Casting a negative long to byte keeps its two's-complement low byte, so -1 is
			// written as 0xFF.
			return new[] {(byte) (long) o};
		}

		public override long UnderlyingMinValue => Convert.ToInt64(sbyte.MinValue);
		public override long UnderlyingMaxValue => Convert.ToInt64(sbyte.MaxValue);

		public override object Clone()
		{
			return new ByteType
			{
				MinValue = this.MinValue,
				MaxValue = this.MaxValue,
				ForcePercentageInput = this.ForcePercentageInput,
				ConstraintType = this.ConstraintType,
				SetValues = this.SetValues.Select(sv => (SetValue) sv.Clone()).ToList()
			};
		}
	}

	/// <summary>
	/// Unsigned word has 16 bits of memory and has a value range of 0 - 65535
	/// </summary>
	public class UWordType : NumericType
	{
		public UWordType() : base("Unsigned Word") {}

		public override int NrBits => 16;

		public override bool IsSigned => false;

		public override bool Validate(object value)
		{
			ushort result;
			return ushort.TryParse(Convert.ToString(value), out result) && ValidateRange(result);
		}

		/// <summary>
		/// BitConverter writes the two bytes in the platform's byte order, as reported by
		/// BitConverter.IsLittleEndian.
		/// </summary>
		public override byte[] GetBytes(object o)
		{
			return BitConverter.GetBytes((ushort) (long) o);
		}

		public override long UnderlyingMinValue => Convert.ToInt64(ushort.MinValue);
		public override long UnderlyingMaxValue => Convert.ToInt64(ushort.MaxValue);


		public override object Clone()
		{
			return new UWordType
			{
				MinValue = this.MinValue,
				MaxValue = this.MaxValue,
				ForcePercentageInput = this.ForcePercentageInput,
				ConstraintType = this.ConstraintType,
				SetValues = this.SetValues.Select(sv => (SetValue) sv.Clone()).ToList()
			};
		}
	}

	/// <summary>
	/// Word (signed) has 16 bits of memory and has a value range of -32768 - 32767
	/// </summary>
	public class WordType : NumericType
	{
		public WordType() : base("Signed Word") {}

		public override int NrBits => 16;

		public override bool IsSigned => true;

		public override bool Validate(object value)
		{
			short result;
			return short.TryParse(Convert.ToString(value), out result) && ValidateRange(result);
		}


		public override byte[] GetBytes(object o)
		{
			return BitConverter.GetBytes((short) (long) o);
		}

		public override long UnderlyingMinValue => Convert.ToInt64(short.MinValue);
		public override long UnderlyingMaxValue => Convert.ToInt64(short.MaxValue);

		public override object Clone()
		{
			return new WordType
			{
				MinValue = this.MinValue,
				MaxValue = this.MaxValue,
				ForcePercentageInput = this.ForcePercentageInput,
				ConstraintType = this.ConstraintType,
				SetValues = this.SetValues.Select(sv => (SetValue) sv.Clone()).ToList()
			};
		}
	}

	/// <summary>
	/// Unsigned double word has 32 bits of memory and has a value range of 0 - 4294967295
	/// </summary>
	public class UDWordType : NumericType
	{
		public UDWordType() : base("Unsigned DWord") {}

		public override int NrBits => 32;

		public override bool IsSigned => false;

		public override bool Validate(object value)
		{
			uint result;
			return uint.TryParse(Convert.ToString(value), out result) && ValidateRange(result);
		}

		public override byte[] GetBytes(object o)
		{
			return BitConverter.GetBytes((uint) (long) o);
		}

		public override long UnderlyingMinValue => Convert.ToInt64(uint.MinValue);
		public override long UnderlyingMaxValue => Convert.ToInt64(uint.MaxValue);


		public override object Clone()
		{
			return new UDWordType
			{
				MinValue = this.MinValue,
				MaxValue = this.MaxValue,
				ForcePercentageInput = this.ForcePercentageInput,
				ConstraintType = this.ConstraintType,
				SetValues = this.SetValues.Select(sv => (SetValue) sv.Clone()).ToList()
			};
		}
	}

	/// <summary>
	/// Double word (signed) has 32 bits of memory and has a value range of -2147483648 - 2147483647
	/// </summary>
	public class DWordType : NumericType
	{
		public DWordType() : base("Signed DWord") {}

		public override int NrBits => 32;

		public override bool IsSigned => true;

		/// <summary>
		/// Unlike the other types, parsing here uses NumberStyles.Any with the invariant culture,
		/// so text such as "1,000" or " 42 " is accepted as 1000 or 42.
		/// </summary>
		public override bool Validate(object value)
		{
			int result;
			return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result)
				   && ValidateRange(result);
		}

		/// <summary>
		/// Re-parses with the same styles because the base ConvertValue's Convert.ToInt64 would
		/// reject formats like "1,000" that Validate accepts here.
		/// </summary>
		public override object ConvertValue(object value)
		{
			int result;
			if (Validate(value) && int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				return (long) result;
			return null;
		}

		/// <summary>
		/// Writes four bytes in platform byte order; the int cast keeps only the low 32 bits of a
		/// long outside int range.
		/// </summary>
		public override byte[] GetBytes(object o)
		{
			return BitConverter.GetBytes((int) Convert.ToInt64(o));
		}

		public override long UnderlyingMinValue => Convert.ToInt64(int.MinValue);
		public override long UnderlyingMaxValue => Convert.ToInt64(int.MaxValue);

		public override object Clone()
		{
			return new DWordType
			{
				MinValue = this.MinValue,
				MaxValue = this.MaxValue,
				ForcePercentageInput = this.ForcePercentageInput,
				ConstraintType = this.ConstraintType,
				SetValues = this.SetValues.Select(sv => (SetValue) sv.Clone()).ToList()
			};
		}
	}
	
	#endregion
}
