/*
 * Backs a portal's signals node in the project explorer tree. It exposes the portal's signals as a
 * freshly built, name-sorted list, plus the count and label the portal itself computes. Changes to
 * the portal's signal collection re-raise notification for the list, the count and the label. A
 * property observer also forwards changes of the portal's NumberOfSignalsText.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class PortalSignalsCollectionViewModel : ViewModelBase
    {
        public PortalSignalsCollectionViewModel(PortalInfoViewModel portal)
        {
            Portal = portal;
            // The observer is stored in a property, so it stays referenced for as long as this
            // view model lives.
            PortalObserver = new PropertyObserver<PortalInfoViewModel>(portal).RegisterHandler(
                p => p.NumberOfSignalsText, p => RaisePropertyChanged(() => NumberOfSignalsText));
            // A weak handler: the tree builds this view model anew on each read of its portal
            // list, and the portal must not keep the discarded ones alive.
            CollectionChangedEventManager.AddHandler(portal.Signals, Signals_CollectionChanged);

         }

        private void Signals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => Signals);
            RaisePropertyChanged(() => NumberOfSignals);
            RaisePropertyChanged(() => NumberOfSignalsText);
        }

        public PortalInfoViewModel Portal
        {
            get;
            private set;
        }

        public PropertyObserver<PortalInfoViewModel> PortalObserver
        {
            get;
            private set;
        }

        /// <summary>
        /// Each read wraps every signal of the portal in a new SignalViewModel and sorts the result
        /// by name.
        /// </summary>
        public ObservableCollection<SignalViewModel> Signals
        {
            get
            {
                return new ObservableCollection<SignalViewModel>(
                    from s in Portal.Signals.OrderBy(s => s.Name)
                    select new SignalViewModel(s, Portal));
            }
        }

        public int NumberOfSignals
        {
            get { return Portal.NumberOfSignals; }
        }

        public string NumberOfSignalsText
        {
            get { return Portal.NumberOfSignalsText; }
        }

        /// <summary>
        /// This is a plain auto-property, so setting it raises no change notification.
        /// </summary>
        public bool IsExpanded { get; set; }
    }
}
