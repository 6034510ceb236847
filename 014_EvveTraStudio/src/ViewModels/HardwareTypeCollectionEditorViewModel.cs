/*
 * Edits the list of hardware types that belong to one unit type. Each type is wrapped in a
 * HardwareTypeEditorViewModel through a collection proxy, which is built from HardwareTypes.
 * Adding gives the new type the next free bit number, up to MaxNumberOfHardwareTypes. The remove
 * command does not remove anything: it sends a RequestRemovalConfirmationMessage, and the public
 * RemoveHardwareType does the removal and then broadcasts a HardwareTypeRemovedMessage. A type
 * cannot be removed while its Id appears as a number in a variable of the unit type's memory-usage
 * or component-count expression.
 */
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Math.Expressions;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.ViewModels
{
    public class HardwareTypeCollectionEditorViewModel : InfrastructureViewModel
    {
        private ObservableCollection<HardwareTypeViewModel> _hardwareTypes;
        public ObservableCollection<HardwareTypeViewModel> HardwareTypes
        {
            get { return _hardwareTypes; }
            // Setting a new collection does not rebuild HardwareTypeEditors;
            // InitHardwareTypeEditors has to be called again afterwards, as the mock subclass
            // does.
            set { Set(() => HardwareTypes, ref _hardwareTypes, value); }
        }

        public ViewModelCollectionProxy<HardwareTypeEditorViewModel, HardwareTypeViewModel> HardwareTypeEditors { get; set; }

        public UnitTypeViewModel UnitType { get; }

        public uint MaxNumberOfHardwareTypes { get; }
        /// <summary>
        /// Bit numbers run from MinHardwareTypeBitNumber to this value; for example, 16 allowed
        /// types give bit numbers 0 to 15.
        /// </summary>
        public uint MaxHardwareTypeBitNumber { get { return MaxNumberOfHardwareTypes - 1; } }
        public uint MinHardwareTypeBitNumber { get { return 0; } }

        public ICommand AddHardwareTypeCommand { get; set; }
        public ICommand RemoveHardwareTypeCommand { get; set; }

        public ChannelGroup ChannelGroup { get; private set; }

        /// <summary>
        /// Only creates the commands. UnitType stays null and MaxNumberOfHardwareTypes stays 0
        /// unless a subclass sets them.
        /// </summary>
        public HardwareTypeCollectionEditorViewModel()
        {
            CreateCommands();
        }

        public HardwareTypeCollectionEditorViewModel(
            ObservableCollection<HardwareTypeViewModel> hardwareTypes,
            UnitTypeViewModel unitType,
            uint maxNumberOfHardwareTypes,
            ChannelGroup channelGroup = null
            ) : this()
        {
            HardwareTypes = hardwareTypes;
            UnitType = unitType;
            MaxNumberOfHardwareTypes = maxNumberOfHardwareTypes;
            ChannelGroup = channelGroup;
            InitHardwareTypeEditors();
        }

        protected void InitHardwareTypeEditors()
        {
            // The proxy maps each editor back to its HardwareType and creates an editor for each
            // model, passing this so that every editor can reach its collection editor.
            HardwareTypeEditors = new ViewModelCollectionProxy<HardwareTypeEditorViewModel, HardwareTypeViewModel>(
                HardwareTypes, vm => vm.HardwareType, model => new HardwareTypeEditorViewModel(model, this));
        }

        private void CreateCommands()
        {
            AddHardwareTypeCommand = new RelayCommand(AddHardwareType, HardwareTypeCanBeAdded);
            RemoveHardwareTypeCommand = new RelayCommand<HardwareTypeEditorViewModel>(RequestRemovalConfirmation, HardwareTypeCanBeRemoved);
        }

        private void AddHardwareType()
        {
            // The Id is computed before the new type is added, so the type's own Id is not counted
            // among the used ones.
            var newHardwareType = new HardwareTypeViewModel(new HardwareType
                {
                    Name = UnitTypeEditorRes.NewHardwareTypeDefaultName,
                    Id = GetNewHardwareTypeBitNumber()
            }, UnitType);
            HardwareTypeEditors.Add(new HardwareTypeEditorViewModel(newHardwareType, this));
        }

        /// <summary>
        /// False while no collection is set, which keeps GetNewHardwareTypeBitNumber from running
        /// on null.
        /// </summary>
        private bool HardwareTypeCanBeAdded()
        {
            return HardwareTypes != null && HardwareTypes.Count < MaxNumberOfHardwareTypes;
        }

        private uint GetNewHardwareTypeBitNumber()
        {
            // Takes the highest Id plus one, or 0 for an empty list. For example, Ids {0, 1, 4}
            // give 5.
            var newId = HardwareTypes.Any() ? (HardwareTypes.Max(ht => ht.Id)) + 1 : MinHardwareTypeBitNumber;

            // Once the next number is past the last bit, the search falls back to the lowest
            // unused bit. For example, with Ids {0, 1, 4} and 5 allowed types, 5 > 4, so the scan
            // of 0..4 returns 2.
            if (newId > MaxHardwareTypeBitNumber)
            {
                var usedBitNumbers = HardwareTypes.Select(ht => ht.Id);
                uint? newBitNumber = Enumerable.Range(0, (int)MaxNumberOfHardwareTypes)
                                             .Select(i => (uint)i)
                                             .FirstOrDefault(i => !usedBitNumbers.Contains(i));

                if (newBitNumber == null)
                {
                    throw new ApplicationException("Could not find a suitable bit number for the new hardware type.");
                }

                return newBitNumber.Value;
            }

            return newId;
        }

        private void RequestRemovalConfirmation(HardwareTypeEditorViewModel hardwareType)
        {
            // Only asks for confirmation; the item stays in the list until RemoveHardwareType is
            // called.
            Messenger.Send(new RequestRemovalConfirmationMessage(hardwareType));
        }

        private static bool HardwareTypeCanBeRemoved(HardwareTypeEditorViewModel hardwareType)
        {
            return hardwareType != null && !HasReferenceToHardwareFromMemorySettings(hardwareType);
        }

        /// <summary>
        /// For example, a memory expression with the variables hw2 and hw5 yields [2, 5], so
        /// hardware types with Id 2 or 5 are reported as referenced. A null or empty expression
        /// counts as having no references.
        /// </summary>
        private static bool HasReferenceToHardwareFromMemorySettings(HardwareTypeEditorViewModel hardwareType)
        {
            UnitTypeViewModel unitType = hardwareType.HardwareType.UnitType;
            var memoryValues = new List<uint>();
            if (!unitType.MemoryUsageExpression.IsNullOrEmpty())
            {
                memoryValues = ValueList(unitType.MemoryUsageExpression);
            }
            var numberOfcomponents = new List<uint>();
            if (!unitType.NumberOfComponentsExpression.IsNullOrEmpty())
            {
                numberOfcomponents = ValueList(unitType.NumberOfComponentsExpression);
            }

            return (memoryValues.IndexOf(hardwareType.HardwareType.Id) != -1 ||
                    numberOfcomponents.IndexOf(hardwareType.HardwareType.Id) != -1);
        }

        /// <summary>
        /// Each variable's first run of digits becomes a value, e.g. "hw3" gives 3; a name with no
        /// digits is skipped.
        /// </summary>
        public static List<uint> ValueList(string expression)
        {
            // Only the first run of digits in a name is taken, so "a12b3" gives 12. A run larger
            // than uint.MaxValue makes uint.Parse throw an OverflowException.
            List<uint> list =
                new Expression(expression).GetVariableIdentifiers().Select(variable =>
                    Regex.Match(variable, @"\d+").Value).Where(v => v.Length > 0).Select(uint.Parse).ToList();
            return list;
        }

        public void RemoveHardwareType(HardwareTypeEditorViewModel hardwareTypeEditor)
        {
            // The editor is removed first; the message then carries the wrapped
            // HardwareTypeViewModel, not the editor.
            HardwareTypeEditors.Remove(hardwareTypeEditor);
            NotifyHardwareTypeRemoved(hardwareTypeEditor.HardwareType);
        }

        private void NotifyHardwareTypeRemoved(HardwareTypeViewModel hardwareType)
        {
            Messenger.Send(new HardwareTypeRemovedMessage(hardwareType));
        }

        /// <summary>
        /// Carries the editor whose removal needs confirmation.
        /// </summary>
        public class RequestRemovalConfirmationMessage
        {
            public HardwareTypeEditorViewModel HardwareType { get; set; }

            public RequestRemovalConfirmationMessage(HardwareTypeEditorViewModel hardwareType)
            {
                HardwareType = hardwareType;
            }
        }

        /// <summary>
        /// Carries the hardware type that has just been removed.
        /// </summary>
        public class HardwareTypeRemovedMessage
        {
            public HardwareTypeViewModel HardwareType { get; private set; }

            public HardwareTypeRemovedMessage(HardwareTypeViewModel hardwareType)
            {
                HardwareType = hardwareType;
            }
        }
    }
}
