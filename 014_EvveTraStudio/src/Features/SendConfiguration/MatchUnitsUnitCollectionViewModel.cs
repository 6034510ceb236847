/*
 * Keeps the units shown in one side of the matching view, together with a full list and a flag
 * that says whether drops are accepted.
 */
using System.Collections.Generic;
using EvveTra.Studio.Infrastructure;
using EvveTra.Windows.Core;

namespace EvveTra.Studio.Features.SendConfiguration
{
    public class MatchUnitsUnitCollectionViewModel : InfrastructureViewModel
    {
        public ThreadSafeObservableCollection<MatchUnitsUnitViewModel> Units { get; private set; }
        /// <summary>
        /// The match handler removes matched units from Units only, so UnitsAll still holds every
        /// unit added through a constructor or AddUnits.
        /// </summary>
        public ThreadSafeObservableCollection<MatchUnitsUnitViewModel> UnitsAll { get; private set; }

        private bool _allowDrop;
        public bool AllowDrop
        {
            get { return _allowDrop; }
            // The window code-behind sets this on mouse-down so that only the list a matched unit
            // came from accepts it.
            set { Set(() => AllowDrop, ref _allowDrop, value); }
        }

        public MatchUnitsUnitCollectionViewModel()
        {
            Units = new ThreadSafeObservableCollection<MatchUnitsUnitViewModel>();
            UnitsAll = new ThreadSafeObservableCollection<MatchUnitsUnitViewModel>();
        }

        public MatchUnitsUnitCollectionViewModel(IEnumerable<MatchUnitsUnitViewModel> units)
        {
            // Both collections are filled from the same sequence, which is enumerated twice.
            Units = new ThreadSafeObservableCollection<MatchUnitsUnitViewModel>(units);
            UnitsAll = new ThreadSafeObservableCollection<MatchUnitsUnitViewModel>(units);
        }

        public void AddUnits(IEnumerable<MatchUnitsUnitViewModel> units)
        {
            foreach (MatchUnitsUnitViewModel unit in units)
            {
                Units.Add(unit);
                UnitsAll.Add(unit);
            }
        }

        /// <summary>
        /// Clears both lists, so afterwards no unit remains, not even one already matched.
        /// </summary>
        public void ClearUnits()
        {
            Units.Clear();
            UnitsAll.Clear();
        }
    }
}
