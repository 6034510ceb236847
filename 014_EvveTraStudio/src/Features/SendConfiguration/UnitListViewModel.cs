using System.Linq;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Features.SendConfiguration
{
    /// <summary>
    /// One of the two unit lists of the send-configuration window (the units on the bus or the
    /// project's units): a unit dropped on a unit of the list is matched with it; a matched unit
    /// dropped on the list itself goes back unmatched.
    /// </summary>
    public class UnitListViewModel : InfrastructureViewModel
    {
        private readonly SendConfigurationWindowViewModel _window;

        public MatchUnitsUnitCollectionViewModel Collection { get; }

        public UnitListViewModel(MatchUnitsUnitCollectionViewModel collection, SendConfigurationWindowViewModel window)
        {
            Collection = collection;
            _window = window;
        }

        public void Select(MatchUnitsUnitViewModel unit)
        {
            _window.RefreshMatchingUnits(unit);
        }

        public void Drop(MatchUnitsUnitViewModel target, MatchUnitsUnitViewModel dragged)
        {
            if (target != null)
            {
                _window.MatchUnits(target, dragged, true);
                return;
            }

            var pair = _window.MatchedUnitPairs.FirstOrDefault(p => p.SystemUnit == dragged || p.ProjectUnit == dragged);
            if (pair != null && Collection.AllowDrop)
            {
                _window.UnmatchUnits(pair);
            }
        }
    }
}
