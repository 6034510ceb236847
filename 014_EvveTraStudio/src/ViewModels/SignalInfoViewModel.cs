/*
 * Wraps a signal description and its animation settings as bindable view models, handing every
 * read and write through to the wrapped model objects. Each setter does nothing when the value is
 * unchanged and otherwise writes the model, then raises change notifications. The display name is
 * computed on every read: the short form wins over the name, and each is evaluated as an
 * expression against the owning component when one was given. The first constructor builds the
 * animation settings wrapper from the model, and the component-aware constructor chains to it
 * before storing the component.
 */
using System;
using EvveTra.Studio.Model;

using System.Windows;
using EvveTra.Studio.Queries;
using System.Drawing;

namespace EvveTra.Studio.ViewModels
{
	/// <summary>
	/// Model must be assigned before any property is read, since most accessors dereference it and
	/// the parameterless constructor leaves it null.
	/// </summary>
	public class SignalInfoViewModel : ViewModelBase
	{
		private SignalStatusAnimationSettingsViewModel _animationSettings;
		/// <summary>
		/// Assigned only by the component-aware constructor; when null, names are shown as literal
		/// text and are not evaluated.
		/// </summary>
		private readonly ComponentInfoViewModel ComponentInfoViewModel;
		public SignalInfo Model { get; set; }

		public int Id
		{
			get { return Model.Id; }
			set
			{
				if (Model.Id == value) return;

				Model.Id = value;
				RaisePropertyChanged(() => Id);
			}
		}

		public Guid Guid
		{
			get { return Model.Guid; }
			set
			{
				if (Model.Guid.Equals(value)) return;

				Model.Guid = value;
				RaisePropertyChanged(() => Guid);
			}
		}

		public SignalType Type
		{
			get { return Model.Type; }
			set
			{
				if (Model.Type == value) return;

				Model.Type = value;
				RaisePropertyChanged(() => Type);
			}
		}

		public string Name
		{
			get
			{
				// Only a name both starting and ending with a quote is unwrapped, and Trim removes
				// every quote at each end, so "\"Temp\"" and "\"\"Temp\"\"" both read as Temp
				// while "\"Temp" is returned unchanged.
				if (Model.Name.StartsWith("\"") && Model.Name.EndsWith("\""))
					return Model.Name.Trim('"');
				return Model.Name;
			}
			set
			{
				if (Model.Name == value) return;

				Model.Name = value;
				RaisePropertyChanged(() => Name);
				// DisplayName reads Model.Name when ShortForm is empty, so it must be refreshed
				// too.
				RaisePropertyChanged(() => DisplayName);
			}
		}

		public string DisplayName
		{
			// The short form takes priority over the name, and an empty string results when both
			// are empty. Any exception from evaluation falls back to the literal text with its
			// quotes trimmed, so a short form "\"T1\"" without a component gives T1.
			get
			{
				var value = "";
				if (string.IsNullOrEmpty(ShortForm))
				{
					if (!string.IsNullOrEmpty(Model.Name))
					{
						if (ComponentInfoViewModel != null)
						{
							try
							{
								value = Studio.HelpClasses.ComponentEvaluateExpressionHelper
									.ValidateExpressionAndEvaluateDefaultValue<string>(Model.Name,
										ComponentInfoViewModel).Trim('"');
							}
							catch (Exception)
							{
								value = Model.Name.Trim('"');
							}
						}
						else
						{
							value = Model.Name.Trim('"');
						}
					}
				}
				else
				{
					value = ShortForm.Trim('"');
					if (ComponentInfoViewModel != null)
					{
						try
						{
							value = Studio.HelpClasses.ComponentEvaluateExpressionHelper
								.ValidateExpressionAndEvaluateDefaultValue<string>(ShortForm, ComponentInfoViewModel)
								.Trim('"');
						}
						catch (Exception)
						{
							// Reached only when evaluation throws, so the short form is shown as
							// typed.
							value = Model.ShortForm.Trim('"');
						}
					}
				}

				return value;
			}
		}

		public string ShortForm
		{
			get { return Model.ShortForm; }
			set
			{
				if (Model.ShortForm == value) return;

				Model.ShortForm = value;
				RaisePropertyChanged(() => ShortForm);
				// DisplayName depends directly on ShortForm.
				RaisePropertyChanged(() => DisplayName);
			}
		}

		public bool IsHidden
		{
			get { return Model.IsHidden; }
			set
			{
				if (Model.IsHidden == value) return;

				Model.IsHidden = value;
				RaisePropertyChanged(() => IsHidden);
			}
		}

		public DataType DataType
		{
			get { return Model.DataType; }
			set
			{
				if (Model.DataType == value) return;

				Model.DataType = value;
				RaisePropertyChanged(() => DataType);
			}
		}

		public string ExpressionString
		{
			get { return Model.ExpressionString; }
			set
			{
				if (Model.ExpressionString == value) return;

				Model.ExpressionString = value;
				RaisePropertyChanged(() => ExpressionString);
			}
		}

		public SignalStatusAnimationSettingsViewModel AnimationSettings
		{
			get { return _animationSettings; }
			set
			{
				if (_animationSettings == value)
					return;
				
				_animationSettings = value;
				// A null value only clears the wrapper; the model keeps its previous settings
				// object.
				if (value != null)
					Model.AnimationSettings = value.model;
				
				RaisePropertyChanged(() => AnimationSettings);
			}
		}

		public SignalInfoViewModel()
		{
		}

		public SignalInfoViewModel(SignalInfo signalInfo)
		{
			// Rejects a null model up front.
			Studio.HelpClasses.ExceptionHelper.ThrowIfNull(signalInfo, "signalInfo");

			Model = signalInfo;
			// Goes through the AnimationSettings setter, so Model.AnimationSettings is reassigned
			// to the wrapper's model.
			CreateAnimationSettings(signalInfo);
		}

		public SignalInfoViewModel(SignalInfo signalInfo, ComponentInfoViewModel componentInfoViewModel) : this(signalInfo)
		{
			this.ComponentInfoViewModel = componentInfoViewModel;
		}

		private void CreateAnimationSettings(SignalInfo signalInfo)
		{
			AnimationSettings = new SignalStatusAnimationSettingsViewModel(signalInfo.AnimationSettings);
		}
	}

	public class SignalStatusAnimationSettingsViewModel : ViewModelBase, ICloneable
	{
		/// <summary>
		/// The settings object every property below reads and writes; it is exposed internally so
		/// the signal wrapper can put it back into its own model.
		/// </summary>
		internal SignalStatusAnimationSettings model;

		public SignalStatusAnimationSettingsViewModel(SignalStatusAnimationSettings model)
		{ 
			this.model = model;
		}

		public bool IsEnabled
		{
			get
			{
				return model.IsEnabled;
			}
			set
			{
				if (model.IsEnabled == value) return;

				model.IsEnabled = value;
				RaisePropertyChanged(nameof(IsEnabled));
			}
		}

		public SignalStatusReportType ReportType
		{
			get { return model.ReportType; }
			set
			{
				if (model.ReportType == value) return;

				model.ReportType = value;
				RaisePropertyChanged(nameof(ReportType));
			}
		}

		public int StatusValueStartBit
		{
			get { return model.StatusValueStartBit; }
			set
			{
				if (model.StatusValueStartBit == value) return;

				model.StatusValueStartBit = value;
				RaisePropertyChanged(nameof(StatusValueStartBit));
			}
		}

		public SignalAnimationType AnimationType
		{
			get { return model.AnimationType; }
			set
			{
				if (model.AnimationType == value) return;

				model.AnimationType = value;
				RaisePropertyChanged(nameof(AnimationType));
			}
		}

		public System.Drawing.Color Color
		{
			get { return model.Color; }
			set
			{
				if (model.Color == value) return;

				model.Color = value;
				RaisePropertyChanged(nameof(Color));
			}
		}


		public SignalAnimationRepetitionType RepetitionType
		{
			get { return model.RepetitionType; }
			set
			{
				if (model.RepetitionType == value) return;

				model.RepetitionType = value;
				RaisePropertyChanged(nameof(RepetitionType));
			}
		}

		public int Repetitions
		{
			get { return model.Repetitions; }
			set
			{
				if (model.Repetitions == value) return;

				model.Repetitions = value;
				RaisePropertyChanged(nameof(Repetitions));
			}
		}

		/// <summary>
		/// Wraps a clone of the settings model, so edits made through the copy reach the cloned
		/// settings and not the original.
		/// </summary>
		public object Clone()
		{
			return new SignalStatusAnimationSettingsViewModel((SignalStatusAnimationSettings)model.Clone());
		}
	}
}
