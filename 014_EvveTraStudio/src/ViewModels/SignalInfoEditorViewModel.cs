using System;
using System.Windows.Input;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.ModifyStatusAnimationSettingsWindow;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// Editor facade over a SignalInfoViewModel of the component being edited, as
    /// PropertyInfoEditorViewModel is for properties: the data type editor works on a view model
    /// of the signal's data type, and the status animation settings are edited in a dialog that
    /// the view opens.
    /// </summary>
    public class SignalInfoEditorViewModel : ViewModelBase
    {
        private DataTypeViewModel _dataType;
        private RelayCommand _modifyStatusAnimationSettingsCommand;

        public SignalInfoEditorViewModel(SignalInfoViewModel info, ComponentInfoViewModel component)
        {
            Info = info;
            Component = component;
        }

        public SignalInfoViewModel Info { get; }

        public ComponentInfoViewModel Component { get; }

        public SignalType Type => Info.Type;

        public DataTypeViewModel DataType
        {
            get => _dataType ?? (_dataType = CreateDataTypeViewModel(Info.DataType));
            set
            {
                _dataType = value;
                Info.DataType = value?.dataType;

                RaisePropertyChanged(() => DataType);
            }
        }

        public ICommand ModifyStatusAnimationSettingsCommand => _modifyStatusAnimationSettingsCommand ??
            (_modifyStatusAnimationSettingsCommand = new RelayCommand(
                () => ModifyStatusAnimationSettingsRequested?.Invoke(new ModifyStatusAnimationSettingsWindowViewModel(Info))));

        /// <summary>
        /// Raised with the dialog's view model; the view shows the dialog.
        /// </summary>
        public event Action<ModifyStatusAnimationSettingsWindowViewModel> ModifyStatusAnimationSettingsRequested;

        private static DataTypeViewModel CreateDataTypeViewModel(DataType dataType)
        {
            switch (dataType)
            {
                case BitType bitType:
                    return new BitTypeViewModel(bitType);
                case NumericType numericType:
                    return new NumericTypeViewModel(numericType);
                case StringType stringType:
                    return new StringTypeViewModel(stringType);
                case StringUTF16LEType stringUtf16LeType:
                    return new StringUTF16LETypeViewModel(stringUtf16LeType);
                default:
                    return dataType == null ? null : new DataTypeViewModel(dataType);
            }
        }
    }
}
