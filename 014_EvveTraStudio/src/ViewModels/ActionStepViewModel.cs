/*
 * Represents one named step of an action, holding its current status view model plus image source
 * and type fields. A step starts as Queued. SetStatus swaps in a fresh ActionStepStatusViewModel
 * only when the status differs, which raises a Status change.
 */
namespace EvveTra.Studio.ViewModels
{
    public class ActionStepViewModel : ViewModelBase
    {
        private string _name;
        private ActionStepStatusViewModel _status;
        private string _statusImageSource;
        private ActionStepStatusImageType _statusImageType;

        public ActionStepViewModel(string name)
        {
            Name = name;
            SetStatus(ActionStepStatus.Queued);
        }

        public void SetStatus(ActionStepStatus newStatus)
        {
            // The null test covers the first call from the constructor. Repeating the current
            // status keeps the existing instance, so a tooltip set on it survives, while a new
            // status drops it.
            if ((Status == null) || (Status.Status != newStatus))
            {
                var status = new ActionStepStatusViewModel(newStatus);
                Status = status;
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public ActionStepStatusViewModel Status
        {
            get => _status;
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Forwards to the current Status and raises no notification of its own.
        /// </summary>
        public string StatusImageTooltipText
        {
            get => Status.ImageTooltipText;
            set => Status.ImageTooltipText = value;
        }

        /// <summary>
        /// Stored separately and not derived from Status.
        /// </summary>
        public string StatusImageSource
        {
            get => _statusImageSource;
            set
            {
                if (_statusImageSource == value)
                {
                    return;
                }

                _statusImageSource = value;
                RaisePropertyChanged(nameof(StatusImageSource));
            }
        }

        public ActionStepStatusImageType StatusImageType
        {
            get => _statusImageType;
            set
            {
                if (_statusImageType == value)
                {
                    return;
                }

                _statusImageType = value;
                RaisePropertyChanged(nameof(StatusImageType));
            }
        }
    }
}
