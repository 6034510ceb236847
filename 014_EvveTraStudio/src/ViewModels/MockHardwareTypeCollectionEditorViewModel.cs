/*
 * Fills the collection editor with one fixed sample hardware type (Id 0) under an empty unit type.
 */
using System.Collections.ObjectModel;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public class MockHardwareTypeCollectionEditorViewModel : HardwareTypeCollectionEditorViewModel
    {
        public MockHardwareTypeCollectionEditorViewModel()
        {
            HardwareTypes = new ObservableCollection<HardwareTypeViewModel>
            {
                new HardwareTypeViewModel(new HardwareType {Id = 0, Name = "Testhårdvaran", Abbreviation = "TEST"}, new UnitTypeViewModel(new UnitType()))
            };
            // Must follow the assignment, because the proxy wraps whichever collection is set at
            // the time.
            InitHardwareTypeEditors();
        }
    }
}
