/*
 * Presents one portal as a tree node by wrapping a PortalInfoViewModel. Name and NumberOfNodesText
 * read through to the wrapped portal, and a property observer built in the constructor re-raises
 * this node's notifications when the portal reports either property changed. The node's only child
 * is a signals collection built from the same portal.
 */
using System.Collections.ObjectModel;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class PortalViewModel : ViewModelBase
    {
        private PortalSignalsCollectionViewModel signalsCollection;

        public PortalViewModel(PortalInfoViewModel portal)
        {
            Portal = portal;
            

            // Storing the chained observer in a property keeps a reference to it for as long as
            // this view model is reachable.
            this.PortalObserver =
                new PropertyObserver<PortalInfoViewModel>(this.Portal)
                    .RegisterHandler(
                        p => p.NumberOfNodesText,
                        p =>
                        {
                            RaisePropertyChanged("NumberOfNodesText");
                        }).RegisterHandler(
                        p => p.Name,
                        p =>
                        {
                            RaisePropertyChanged("Name");
                        });

            SignalsCollection = new PortalSignalsCollectionViewModel(portal);
        }

        public PortalInfoViewModel Portal { get; private set; }

        /// <summary>
        /// Each read builds a new one-element collection around the current SignalsCollection, so
        /// replacing SignalsCollection changes what later reads return.
        /// </summary>
        public ObservableCollection<object> PortalItems => new ObservableCollection<object>(new object[] { SignalsCollection});

        public PropertyObserver<PortalInfoViewModel> PortalObserver { get; private set; }

        public bool IsExpanded { get; set; }

        public string Name
        {
            get
            {
                return Portal.Name;
            }
            set
            {
                // Assigning the name the portal already has returns early and raises no
                // notification.
                if (Portal.Name == value)
                    return;

                Portal.Name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string NumberOfNodesText
        {
            get
            {
                return Portal.NumberOfNodesText;
            }
        }

        public PortalSignalsCollectionViewModel SignalsCollection
        {
            get
            {
                return signalsCollection;
            }
            set
            {
                // Assigning the instance already held raises no notification.
                if (signalsCollection == value)
                    return;

                signalsCollection = value;
                RaisePropertyChanged("SignalsCollection");
            }
        }
    }
}
