/*
 * Computes project usage for a tool window: how many component nodes the schemas hold and how much
 * component memory is used, against limits evaluated from the master unit type's expressions. Each
 * refresh re-reads the master unit and its hardware support list, resets all figures to zero, and
 * recalculates them. It then derives the limit-exceeded flags, the chart pairs and the percentage
 * texts. A change of the main window's Project property triggers a refresh, and so does each of
 * four messenger notifications. Any failure during calculation leaves the figures at zero and
 * posts an error notification.
 */
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Messages;
using GalaSoft.MvvmLight;
using Math.Expressions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EvveTra.Studio.ViewModels.Statistics
{
    public class StatisticsViewModel : ToolWindowViewModel
    {
        public const string ToolContentId = "StatisticsTool";

        private bool _componentsLimitExceeded;
        private bool _memoryLimitExceeded;
        private string? _numberOfComponentsText;
        private string? _memoryUsageText;
        private long _maxNumberOfComponents;
        private long _maxMemoryUsage;
        private long _currentNumberOfComponents;
        private long _currentMemoryUsage;

        public int X { get; set; }
        public int Y { get; set; }
        public int Key { get; set; }
        public int Value { get; set; }
        public MainWindowViewModel MainWindow { get; set; }
        public UnitViewModel? Master { get; set; }
        public List<HardwareTypeSupportViewModel>? SupportedHardwares { get; set; }


        public bool ComponentsLimitExceeded
        {
            get => _componentsLimitExceeded;
            set => Set(() => ComponentsLimitExceeded, ref _componentsLimitExceeded, value);
        }

        public bool MemoryLimitExceeded
        {
            get => _memoryLimitExceeded;
            set => Set(() => MemoryLimitExceeded, ref _memoryLimitExceeded, value);
        }

        public string? NumberOfComponentsText
        {
            get => _numberOfComponentsText;
            set => Set(() => NumberOfComponentsText, ref _numberOfComponentsText, value);
        }

        public string? MemoryUsageText
        {
            get => _memoryUsageText;
            set => Set(() => MemoryUsageText, ref _memoryUsageText, value);
        }

        public long MaxNumberOfComponents
        {
            get => _maxNumberOfComponents;
            set => Set(() => MaxNumberOfComponents, ref _maxNumberOfComponents, value);
        }

        public long MaxMemoryUsage
        {
            get => _maxMemoryUsage;
            set => Set(() => MaxMemoryUsage, ref _maxMemoryUsage, value);
        }

        public long CurrentNumberOfComponents
        {
            get => _currentNumberOfComponents;
            set => Set(() => CurrentNumberOfComponents, ref _currentNumberOfComponents, value);
        }

        public long CurrentMemoryUsage
        {
            get => _currentMemoryUsage;
            set => Set(() => CurrentMemoryUsage, ref _currentMemoryUsage, value);
        }

        /// <summary>
        /// Used versus remaining, with remaining floored at zero: max 100 and current 120 gives 0.
        /// A new array is built on each read, so bindings refresh only when SetStatistics raises
        /// the change.
        /// </summary>
        public KeyValuePair<string, long>[] MemoryUsages => new KeyValuePair<string, long>[]
        {
            new(Resources.StatisticsRes.CurrentText, CurrentMemoryUsage ),
            new(Resources.StatisticsRes.RemainingText, System.Math.Max(MaxMemoryUsage - CurrentMemoryUsage, 0))
        };

        public KeyValuePair<string, long>[] ComponentUsages => new KeyValuePair<string, long>[]
        {
            new(Resources.StatisticsRes.CurrentText, CurrentNumberOfComponents ),
            new(Resources.StatisticsRes.RemainingText, System.Math.Max(MaxNumberOfComponents - CurrentNumberOfComponents, 0))
        };

        public StatisticsViewModel(MainWindowViewModel mainWindow)
        {

            Title = Resources.StatisticsRes.Title;
            ContentId = ToolContentId;

            MainWindow = mainWindow;

            RefreshMaster();


            MainWindow.PropertyChanged += MainWindowOnPropertyChanged;

            // Each message reruns the whole refresh; nothing is updated incrementally.
            Messenger.Register<ChangedProjectMasterMessage>(this, (message) => { RefreshMaster(); }, false);
            Messenger.Register<ProjectUnitsChangedMessage>(this, (message) => { RefreshMaster(); }, false);
            Messenger.Register<SchemaNodeCollectionChangedMessage>(this, (message) => { RefreshMaster(); }, false);
            Messenger.Register<UnitViewModel.UpdatedHardwareSupportMessage>(this, (message) => { RefreshMaster(); }, false);
        }

        protected StatisticsViewModel()
        {
            // Used for design time mock
        }

        /// <summary>
        /// Order matters: the hardware list is read from the new Master, expression evaluation
        /// inside SetStatistics looks up hw variables in that list, and the texts are built from
        /// the freshly computed numbers.
        /// </summary>
        private void RefreshMaster()
        {
            Master = GetMasterUnit();
            SupportedHardwares = GetAvailableHardwareTypes();
            SetStatistics(Master);
            SetStatisticsText();
        }

        protected void SetStatisticsText()
        {
            // Rounded to whole percent, and a zero limit shows 0% instead of dividing by zero. For
            // example, 7 of 20 gives "7/20 (35%)", and 1 of 8 gives 12% because decimal rounding
            // defaults to round-half-to-even.
            decimal currentComponents = MaxNumberOfComponents == 0 ?
                                           0
                                         : System.Math.Round(CurrentNumberOfComponents / (decimal)MaxNumberOfComponents * 100, 0);
            decimal totalUsage = MaxMemoryUsage == 0 ?
                                           0
                                       : System.Math.Round(CurrentMemoryUsage / (decimal)MaxMemoryUsage * 100, 0);
            NumberOfComponentsText = CurrentNumberOfComponents.ToString() + "/" + MaxNumberOfComponents.ToString() + " (" + currentComponents.ToString() + "%)";
            MemoryUsageText = CurrentMemoryUsage.ToString() + "/" + MaxMemoryUsage.ToString() + " (" + totalUsage.ToString() + "%)";
        }

        private UnitViewModel? GetMasterUnit()
        {
            if (MainWindow.Project == null)
            {
                // Without a project, an empty UnitViewModel is returned instead of null;
                // SetStatistics still skips calculation because it also checks Project.
                return new UnitViewModel();
            }
            return MainWindow.Project.GetMasterUnit();
        }

        private List<HardwareTypeSupportViewModel> GetAvailableHardwareTypes()
        {
            // Copies the master's hardware support into a new list; a missing master or list
            // yields an empty list, so later lookups never see null.
            return Master?.HardwareSupport?.ToList() ?? new List<HardwareTypeSupportViewModel>();
        }


        private void SetStatistics(UnitViewModel? master)
        {
            // Zeroing first means that a missing project, a null master and a failed calculation
            // all end as 0/0.
            MaxNumberOfComponents = 0;
            MaxMemoryUsage = 0;
            CurrentMemoryUsage = 0;
            CurrentNumberOfComponents = 0;
            if (MainWindow.Project != null && master != null)
            {
                TryCalculateStatistics(master);
            }
            // Strictly greater than, so 0/0 and exactly-at-limit values both leave the flags
            // false.
            ComponentsLimitExceeded = CurrentNumberOfComponents > MaxNumberOfComponents;
            MemoryLimitExceeded = CurrentMemoryUsage > MaxMemoryUsage;
            // These arrays are computed on read, so their change has to be raised explicitly.
            RaisePropertyChanged(() => MemoryUsages);
            RaisePropertyChanged(() => ComponentUsages);
        }


        private void TryCalculateStatistics(UnitViewModel master)
        {
            try
            {
                // Limits come from the unit type's expressions, memory use from the project, and
                // the count from every ComponentNodeViewModel across all schemas.
                MaxNumberOfComponents = SetStatisticsByExpression(master.UnitType.NumberOfComponentsExpression);
                MaxMemoryUsage = SetStatisticsByExpression(master.UnitType.MemoryUsageExpression);
                CurrentMemoryUsage = MainWindow.Project.GetUsedComponentMemoryBits();
                var componentNodes = MainWindow.Project.Schemas.SelectMany(s => s.SchemaNodes.OfType<ComponentNodeViewModel>()).ToList();
                CurrentNumberOfComponents = componentNodes.Count();
            }
            catch (Exception ex)
            {
                // Resets everything, so a partially computed result never shows alongside the
                // error.
                MaxNumberOfComponents = 0;
                MaxMemoryUsage = 0;
                CurrentMemoryUsage = 0;
                CurrentNumberOfComponents = 0;
                // The notification is queued on the dispatcher rather than sent inline.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    MessengerInstance.Send(
                        new NotificationMessage { Message = $"Failed to calculate statistics, {ex}", Severity = Severity.Error, Exception = ex });
                }));
            }
        }
        private long SetStatisticsByExpression(string expression)
        {
            // When IsNullOrEmpty holds for the expression, the limit is 0 and nothing is parsed.
            return expression.IsNullOrEmpty() ? 0 : TryValidateExpression(expression);
        }

        private long TryValidateExpression(string expressionInput)
        {
            var expression = new Math.Expressions.Expression(expressionInput);
            // Only identifiers of the form hw plus a hardware type id are bound, to that
            // hardware's IsSupported value; for example, hw12 with IsSupported false becomes
            // false. Identifiers with no matching entry stay unset. Two entries with the same id
            // make SingleOrDefault throw, which TryCalculateStatistics turns into zeroed figures
            // and an error notification.
            foreach (var identifier in expression.GetVariableIdentifiers())
            {
                if (identifier.StartsWith("hw"))
                {
                    var supportedHardware = SupportedHardwares.SingleOrDefault(
                        hw => ($"hw{hw.HardwareTypeId}") == identifier);
                    var hardware = SupportedHardwares.SingleOrDefault(
                        hw => ($"hw{hw.HardwareTypeId}") == identifier);
                    bool isSupported = hardware is { IsSupported: true };

                    if (supportedHardware != null)
                    {
                        expression.SetVariableValue(identifier, isSupported);
                    }
                }
            }

            var result = expression.Evaluate();
            // Only a long result is used; any other result type, such as a double or a bool, gives
            // a limit of 0.
            return result is long ? (long)result : 0;
        }

        private void MainWindowOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // No other main window property triggers a refresh.
            if (propertyChangedEventArgs.PropertyName == "Project")
            {
                RefreshMaster();
            }
        }
    }
}
