/*
 * Edits a NumericType model in place. The range, constraint and percentage properties write
 * straight through to the model and raise change notifications. The set-value list is a proxy over
 * the model's SetValues, so adds, removals and moves change the model too. The two range setters
 * keep MinValue no greater than MaxValue by pushing the other bound, and they reset an
 * out-of-range entry to the underlying type's limit. The commands that add, remove and reorder set
 * values are created on first use and then cached.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace EvveTra.Studio.ViewModels
{
	public class NumericTypeViewModel : DataTypeViewModel
	{
		internal NumericType numericType;

		public NumericTypeViewModel(NumericType numericType) : base(numericType)
		{
			this.numericType = numericType;

			// A first set value with empty text is given the default name. This changes the model
			// before the proxy wraps it.
			if (this.numericType.SetValues.Any() && string.IsNullOrEmpty(this.numericType.SetValues.First().Text))
			{
				this.numericType.SetValues.First().Text = DataTypeEditorRes.DefaultNewSetValueName;
			}

			SetValues = new ViewModelCollectionProxy<SetValueViewModel, SetValue>
			(
				this.numericType.SetValues,
				svm => svm.setValue,
				sv => new SetValueViewModel(sv)
			);
		}

		public ComponentInfoViewModel Component { get; set; }

		public uint PropertyId { get; set; }

		public object ConvertValue(object value)
		{
			return numericType.ConvertValue(value);
		}

		public long MinValue
		{
			get
			{
				return numericType.MinValue;
			}

			set
			{
				if (numericType.MinValue == value)
					return;
				
				// Raising the minimum above the maximum drags the maximum up through its setter.
				// With a range of 0..10, setting 20 gives 20..20, and that setter's own check then
				// finds nothing to do.
				if (ValidateConstraintValue(value))
				{
					numericType.MinValue = value;

					if (MaxValue < numericType.MinValue)
					{
						MaxValue = numericType.MinValue;
					}
				}
				else
				{
					// A value outside the underlying range is not rejected; it is replaced with
					// the underlying minimum.
					numericType.MinValue = numericType.UnderlyingMinValue;
				}

				RaisePropertyChanged(nameof(MinValue));
			}
		}

		public Constraint ConstraintType
		{
			get
			{
				return numericType.ConstraintType;
			}

			set
			{
				if (numericType.ConstraintType == value)
					return;

				numericType.ConstraintType = value;

				RaisePropertyChanged(nameof(ConstraintType));
			}
		}

		public long MaxValue
		{
			get
			{
				return numericType.MaxValue;
			}

			set
			{
				if (numericType.MaxValue == value)
					return;

				if (ValidateConstraintValue(value))
				{
					numericType.MaxValue = value;

					if (MinValue > numericType.MaxValue)
					{
						MinValue = numericType.MaxValue;
					}
				}
				else
				{
					// In the same way, an out-of-range maximum becomes the underlying maximum.
					numericType.MaxValue = numericType.UnderlyingMaxValue;
				}

				RaisePropertyChanged(nameof(MaxValue));
			}
		}

		public bool ForcePercentageInput
		{
			get { return numericType.ForcePercentageInput; }
			set
			{
				if (numericType.ForcePercentageInput == value)
				{
					return;
				}
				numericType.ForcePercentageInput = value;
				RaisePropertyChanged(nameof(ForcePercentageInput));
			}
		}

		public bool ValidateConstraintValue(long value)
		{
			// Both underlying limits are inclusive.
			return value >= numericType.UnderlyingMinValue && value <= numericType.UnderlyingMaxValue;
		}

		public ViewModelCollectionProxy<SetValueViewModel, SetValue> SetValues { get; private set; }

		public ICommand AddSetValueCommand
		{
			get
			{
				return addSetValueCommand ?? (addSetValueCommand = new RelayCommand(
					() => AddSetValue()
				));
			}
		}

		public ICommand RemoveSetValueCommand
		{
			get
			{
				// Removal is offered only while more than one set value exists, so this command
				// never empties the list.
				return removeSetValueCommand ?? (removeSetValueCommand = new RelayCommand<SetValueViewModel>(
					s => RemoveSetValue(s),
					s => SetValues.Count > 1
				));
			}
		}

		public ICommand MoveUpSetValueCommand
		{
			get
			{
				return moveUpSetValueCommand ?? (moveUpSetValueCommand = new RelayCommand<SetValueViewModel>(
					s => MoveUpSetValue(s),
					s => SetValues.IndexOf(s) != 0
				));
			}
		}

		public ICommand MoveDownSetValueCommand
		{
			get
			{
				return moveDownSetValueCommand ?? (moveDownSetValueCommand = new RelayCommand<SetValueViewModel>(
					s => MoveDownSetValue(s),
					s => SetValues.IndexOf(s) != SetValues.Count - 1
				));
			}
		}

		private void RemoveSetValue(SetValueViewModel sv)
		{
			SetValues.Remove(sv);
		}

		private void AddSetValue()
		{
			// 1. Create set value

			var setValue = new SetValue() { Key = SetValues.Any() ? (SetValues.Max(sv => sv.Key) + 1) : 0 };

			// The key is one above the largest existing key, or 0 for an empty list, so keys 0 and
			// 3 give 4. The text starts as the default name, then becomes "name (1)", "name (2)"
			// and so on until no set value has it.
			var text = DataTypeEditorRes.DefaultNewSetValueName;
			var index = 1;

			while (SetValues.Any(sv => sv.Text == text))
				text = SetValues.Any() ? $"{DataTypeEditorRes.DefaultNewSetValueName} ({index++})" : DataTypeEditorRes.DefaultNewSetValueName;

			setValue.Text = text;

			// 2. Add it to collection
			SetValues.Add(new SetValueViewModel(setValue));
		}

		private void MoveUpSetValue(SetValueViewModel s)
		{
			var oldIndex = SetValues.IndexOf(s);
			var newIndex = oldIndex - 1;

			SetValues.Move(oldIndex, newIndex);
		}

		private void MoveDownSetValue(SetValueViewModel s)
		{
			var oldIndex = SetValues.IndexOf(s);
			var newIndex = oldIndex + 1;

			SetValues.Move(oldIndex, newIndex);
		}

		private RelayCommand addSetValueCommand;
		private RelayCommand<SetValueViewModel> removeSetValueCommand;
		private RelayCommand<SetValueViewModel> moveUpSetValueCommand;
		private RelayCommand<SetValueViewModel> moveDownSetValueCommand;
	}
}
