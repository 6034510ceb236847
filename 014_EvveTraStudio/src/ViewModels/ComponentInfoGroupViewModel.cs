/*
 * Wraps a ComponentInfoGroup so its Name can be edited from the view. The setter writes through to
 * the model and notifies only when the name actually changes; Id reads the model's Id.
 */
using EvveTra.Studio.Features.ComponentToolbox;
using EvveTra.Studio.Features.ComponentToolbox.Handlers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
	public class ComponentInfoGroupViewModel : ViewModelBase
	{
		public ComponentInfoGroup Model { get; }
		public uint Id => this.Model.Id;

		public ComponentInfoGroupViewModel(ComponentInfoGroup model)
		{
			this.Model = model;
		}

		public string Name
		{
			get => this.Model.Name;
			set
			{
				if (this.Model.Name == value)
					return;

				this.Model.Name = value;
				this.RaisePropertyChanged(() => this.Name);
			}
		}
	}
}
