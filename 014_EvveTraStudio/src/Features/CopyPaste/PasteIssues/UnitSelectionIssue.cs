namespace EvveTra.Studio.Features.CopyPaste.PasteIssues;

using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A copied unit that cannot go onto the project unit it came from; the user picks another unit
/// of the same unit type that is not placed yet, or ignores the unit. The unit counterpart of
/// ChannelSelectionIssue.
/// </summary>
public abstract class UnitSelectionIssue : InfrastructureViewModel, IPasteIssue
{
    private UnitOption _selectedUnit;
    private bool _hasDuplicateUnit;
    private bool _isValid;
    private string _validationMessage;
    private readonly ProjectViewModel _project;
    private readonly UnitSelectionIssueValidatorBase[] _validatorsInOrder;

    public abstract string Description { get; }

    public UnitNode UnitToPaste { get; set; }

    public ClipboardSchema ClipboardSchema { get; set; }

    public UnitOption IgnoreUnitOption { get; private set; }

    public IEnumerable<UnitOption> UnitOptions { get; private set; }

    public UnitOption SelectedUnit
    {
        get { return _selectedUnit; }
        set
        {
            if (_selectedUnit == value)
            {
                return;
            }

            _selectedUnit = value;
            RaisePropertyChanged(() => SelectedUnit);
        }
    }

    /// <summary>
    /// A resolution needs the issue's own checks passed, no other issue choosing the same unit, and
    /// a chosen option that is valid.
    /// </summary>
    public bool HasResolution => IsValid && !HasDuplicateUnit && SelectedUnit != null && SelectedUnit.IsValid;

    public bool HasDuplicateUnit
    {
        get { return _hasDuplicateUnit; }
        set
        {
            if (_hasDuplicateUnit == value)
            {
                return;
            }

            _hasDuplicateUnit = value;
            RaisePropertyChanged(() => HasDuplicateUnit);
            RaisePropertyChanged(() => WarningIconToolTip);
        }
    }

    public bool IsValid
    {
        get { return _isValid; }
        set
        {
            if (_isValid == value)
            {
                return;
            }

            _isValid = value;
            RaisePropertyChanged(() => IsValid);
        }
    }

    public string ValidationMessage
    {
        get { return _validationMessage; }
        set
        {
            if (_validationMessage == value)
            {
                return;
            }

            _validationMessage = value;
            RaisePropertyChanged(() => ValidationMessage);
            RaisePropertyChanged(() => WarningIconToolTip);
        }
    }

    public string WarningIconToolTip
    {
        get
        {
            // A duplicate choice outranks the validation message in the tooltip.
            if (HasDuplicateUnit)
            {
                return MainWindowRes.ResolvePasteIssues_DuplicateSelectedUnitsErrorMessage;
            }

            return !IsValid ? ValidationMessage : string.Empty;
        }
    }

    public string ResolveLabelText => MainWindowRes.UnitSelectionIssue_ResolveLabelText;

    protected UnitSelectionIssue()
    {
        // Parameterless construction sets only a unit name and one valid option; Init and Resolve
        // rely on the validators, clipboard schema and ignore option that the other constructor
        // sets.
        UnitToPaste = new UnitNode { UnitName = "Unit 1" };
        UnitOptions = new[] { new UnitOption { Title = "Unit 2", IsValid = true } };
    }

    protected UnitSelectionIssue(UnitNode unitToPaste, ClipboardSchema clipboardSchema, ProjectViewModel project)
    {
        UnitToPaste = unitToPaste;
        ClipboardSchema = clipboardSchema;
        _project = project;
        _validatorsInOrder = new UnitSelectionIssueValidatorBase[]
        {
            new MissingVisibleConnectedUnitSignalsValidator(project, QueryExecutor, clipboardSchema)
        };

        // Guid.Empty as the unit id, but Resolve recognizes the ignore choice by reference, not by
        // this id.
        IgnoreUnitOption = new UnitOption
        {
            UnitId = Guid.Empty,
            Title = MainWindowRes.UnitSelectionIssue_IgnoreUnitOptionTitle,
            IsValid = true
        };
        // The ignore option always comes first, ahead of the project's units.
        UnitOptions = new[] { IgnoreUnitOption }.Concat(GetUnitOptions()).ToArray();
    }

    /// <summary>
    /// Units of the copied unit's type, by id; one already placed in a schema is shown but cannot
    /// be chosen.
    /// </summary>
    private IEnumerable<UnitOption> GetUnitOptions()
    {
        // Only units of the copied unit's type are offered, ordered by id so the list keeps a
        // fixed order.
        return _project.Units
            .Where(u => u.Model.UnitType.Id == UnitToPaste.UnitTypeId)
            .OrderBy(u => u.Id)
            .Select(u =>
            {
                var isPlaced = Query(new IsUnitPlacedQuery { UnitGuid = u.Guid, Project = _project });
                return new UnitOption
                {
                    UnitId = u.Guid,
                    Title = u.Name,
                    IsValid = !isPlaced,
                    ValidationMessage = isPlaced ? CommonRes.HasAlreadyBeenAlreadyPlaced : string.Empty
                };
            })
            .ToArray();
    }

    public void Init()
    {
        Validate();
        // Validate runs once now and again on each later change of SelectedUnit; each call of Init
        // adds another handler.
        PropertyChanged += (sender, args) =>
        {
            if (args.PropertyName == nameof(SelectedUnit))
            {
                Validate();
            }
        };
    }

    private void Validate()
    {
        // Reset before the validators, so an earlier message does not stay once all pass.
        IsValid = true;
        ValidationMessage = string.Empty;
        foreach (var validator in _validatorsInOrder)
        {
            var result = validator.Validate(this);
            if (!result.IsValid)
            {
                IsValid = false;
                ValidationMessage = result.ValidationMessage;
                break;
            }
        }
    }

    /// <summary>
    /// Ignoring drops the copied unit from the clipboard schema; otherwise the copy is pasted
    /// onto the chosen unit.
    /// </summary>
    public void Resolve()
    {
        // Compared by reference with the ignore option this issue created.
        if (SelectedUnit == IgnoreUnitOption)
        {
            ClipboardSchema.Units.Remove(UnitToPaste);
            return;
        }

        // The copy is redirected by guid; the unit's other copied data is kept.
        UnitToPaste.UnitGuid = SelectedUnit.UnitId;
    }

    public class UnitOption
    {
        public Guid UnitId { get; set; }

        public string Title { get; set; }

        public bool IsValid { get; set; }

        public string ValidationMessage { get; set; }
    }
}
