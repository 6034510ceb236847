/*
 * A plain view model holding a node's type, name, extension and full original path.
 */
using EvveTra.Studio.Infrastructure;
using FileService.Contract.Dtos;

namespace EvveTra.Studio.ViewModels
{
	public class PendingNodeViewModel : InfrastructureViewModel
	{
		public NodeType NodeType { get; set; }
		
		public string Name { get; set; }
		
		public string Extension { get; set; }

		/// <summary>
		/// Only this property raises change notifications. The others are plain auto-properties, so
		/// later changes to them are not announced.
		/// </summary>
		public string FullOriginalPath
		{
			get => _fullOriginalPath;
			set
			{
				if (value == _fullOriginalPath) return;

				_fullOriginalPath = value;
				RaisePropertyChanged(nameof(FullOriginalPath));
			}
		}

		private string _fullOriginalPath;
	}
}
