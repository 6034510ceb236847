/*
 * Pairs a ComponentInfoViewModel with a compatibility flag given at construction, taking
 * DisplayText from the wrapped component. Setting IsCompatible later raises no change
 * notification.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace EvveTra.Studio.ViewModels
{
	public class ComponentCompatibilityViewModel : ViewModelBase
	{

		#region Properties
		public ComponentInfoViewModel Component { get; }
		public bool IsCompatible { get; set; }
		public string DisplayText => Component.DisplayText;
		#endregion

		#region Constructor

		public ComponentCompatibilityViewModel(ComponentInfoViewModel component, bool isCompatible)
		{
			Component = component;
			IsCompatible = isCompatible;
		}

		#endregion

		#region Relay Commands

		#endregion

		#region Commands


		#endregion

		#region Methods


		#endregion

		#region Message Handlers
		#endregion

		#region Event Handlers
		#endregion
	}
}
