/*
 * A numeric type view model for a BitType; it adds nothing to NumericTypeViewModel's behaviour.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.ViewModels
{
	public class BitTypeViewModel : NumericTypeViewModel
	{
		public BitTypeViewModel(BitType bitType) : base(bitType)
		{
		}
	}
}
