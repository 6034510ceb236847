/*
 * Editing wrapper around a UnitTypeGroupViewModel: UnitTypeGroup is a notifying property, and Name
 * passes through to the wrapped group, notifying only when the value really changes. The
 * parameterless constructor leaves UnitTypeGroup unset, so it must be assigned before Name is
 * used.
 */
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Models.FirmwareManager;

public class UnitTypeGroupEditorViewModel : InfrastructureViewModel
{
    public UnitTypeGroupEditorViewModel()
    {
    }

    public UnitTypeGroupEditorViewModel(UnitTypeGroupViewModel unitTypeGroup) : this()
    {
        UnitTypeGroup = unitTypeGroup;
    }

    private UnitTypeGroupViewModel _unitTypeGroup;

    public UnitTypeGroupViewModel UnitTypeGroup
    {
        get => _unitTypeGroup;

        set
        {
            Set(() => UnitTypeGroup, ref _unitTypeGroup, value);
        }
    }

    public string Name
    {
        get => UnitTypeGroup.Name;

        set
        {
            if (UnitTypeGroup.Name == value)
            {
                return;
            }

            UnitTypeGroup.Name = value;

            RaisePropertyChanged(() => Name);
        }
    }
}
