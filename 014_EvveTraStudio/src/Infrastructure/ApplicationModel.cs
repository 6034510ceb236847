/*
 * Holds the project, its file name and the current properties selection as shared state. Each
 * setter raises PropertyChanged with the property's name so listeners can refresh.
 */
using EvveTra.Studio.Model;
using System.ComponentModel;

namespace EvveTra.Studio.Infrastructure
{
    internal class ApplicationModel : INotifyPropertyChanged
    {
        private string projectFileName;
        private Project project;
        private PropertiesSelection currentSelection;
        public string ProjectFileName
        {
            get { return projectFileName; }
            set
            {
                // The event fires on every assignment, even when the new value equals the old one,
                // because no comparison is made.
                projectFileName = value;
                OnPropertyChanged("ProjectFileName");
            }
        }
        public Project Project
        {
            get { return project; }
            set
            {
                project = value;
                OnPropertyChanged("Project");
            }
        }
        public PropertiesSelection CurrentSelection
        {
            get { return currentSelection; }
            set
            {
                currentSelection = value;
                OnPropertyChanged("CurrentSelection");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no handler attached, the null-conditional call skips raising, so setting a
            // property with no listeners does nothing more.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
