/*
 * Pairs one hardware type with the collection editor that created it, so a view bound to a single
 * item can reach that collection editor.
 */
namespace EvveTra.Studio.ViewModels
{
    public class HardwareTypeEditorViewModel : ViewModelBase
    {
        public HardwareTypeEditorViewModel(HardwareTypeViewModel hardwareType, HardwareTypeCollectionEditorViewModel collectionEditor)
        {
            CollectionEditor = collectionEditor;
            HardwareType = hardwareType;
        }

        public HardwareTypeCollectionEditorViewModel CollectionEditor { get; set; }
        public HardwareTypeViewModel HardwareType { get; set; }

    }
}
