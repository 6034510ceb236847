/*
 * Wraps an action step status for display, mapping it to an image, a tooltip and an image type.
 * Status has no change notification, and Image and the default tooltip are computed from it on
 * each read.
 */
using System.Drawing;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels
{
    public class ActionStepStatusViewModel : ViewModelBase
    {
        public ActionStepStatusViewModel(ActionStepStatus status)
        {
            Status = status;
        }

        public ActionStepStatus Status { get; set; }

        #region Image

        public Bitmap Image
        {
            get
            {
                switch (Status)
                {
                    case ActionStepStatus.InProgress: return ActionStepStatusImages.InProgress;
                    case ActionStepStatus.Failed: return ActionStepStatusImages.Failed;
                    case ActionStepStatus.Completed: return ActionStepStatusImages.Completed;
                    // Any other status, such as Queued, shows the blank image.
                    default: return ActionStepStatusImages.Blank;
                }
            }
        }

        private string imageTooltipText = null;
        public string ImageTooltipText
        {
            get
            {
                if (!string.IsNullOrEmpty(imageTooltipText))
                {
                    return imageTooltipText;
                }

                // The status enum name is the resource key, so Failed looks up "Failed". Setting
                // the text to null or empty returns to this lookup.
                return ActionStepRes.ResourceManager.GetString(Status.ToString());
            }
            set
            {
                if (imageTooltipText == value)
                {
                    return;
                }

                imageTooltipText = value;
                RaisePropertyChanged(nameof(ImageTooltipText));
            }
        }

        public ActionStepStatusImageType ImageType
        {
            get
            {
                return ActionStepStatusImageType.Static;
            }
        }
        #endregion
    }
}
