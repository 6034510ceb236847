/*
 * Holds a tool window's Title and ContentId, each raising PropertyChanged only when the new string
 * differs by ordinal comparison; Title notifies by name and ContentId through an expression.
 */
namespace EvveTra.Studio.ViewModels
{
	using EvveTra.Studio.Infrastructure;

	public class ToolWindowViewModel : InfrastructureViewModel
	{
		private string _contentId;
		private string _title;

		public string Title
		{
			get { return _title; }
			set
			{
				if ( _title != value )
				{
					_title = value;
					RaisePropertyChanged( "Title" );
				}
			}
		}

		public string ContentId
		{
			get { return _contentId; }
			set
			{
				if ( _contentId != value )
				{
					_contentId = value;
					RaisePropertyChanged( () => ContentId );
				}
			}
		}

		public ToolWindowViewModel() : base()
		{
		}
	}
}
