/*
 * Tool window view model that holds the object currently shown in the property editor and notifies
 * bindings when the selection changes.
 */
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels
{
	public class PropertyEditorViewModel : ToolWindowViewModel
	{
		public const string ToolContentId = "PropertyEditorTool";

		private object selectedObject;

		public PropertyEditorViewModel()
		{
			ContentId = ToolContentId;
			Title = PropertyEditorRes.HeaderTitleText;
		}

		public object SelectedObject
		{
			get
			{
				return selectedObject;
			}

			// Uses reference comparison, so assigning the same object raises no notification.
			set
			{
				if (selectedObject == value)
				{
					return;
				}

				selectedObject = value;
				RaisePropertyChanged("SelectedObject");
			}
		}
	}
}
