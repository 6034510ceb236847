using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// One named value of a numeric type whose constraint is a set; setters write through to the
    /// model. Two view models of the same model are equal, so a set value found again through a
    /// new view model matches the one already listed.
    /// </summary>
    public class SetValueViewModel : ViewModelBase
    {
        internal readonly SetValue setValue;

        public SetValueViewModel(SetValue setValue)
        {
            this.setValue = setValue;
        }

        public long Key
        {
            get => setValue.Key;
            set
            {
                if (setValue.Key == value) return;

                setValue.Key = value;
                RaisePropertyChanged(() => Key);
            }
        }

        public string Text
        {
            get => setValue.Text;
            set
            {
                if (setValue.Text == value) return;

                setValue.Text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        public string VisibilityExpression
        {
            get => setValue.VisibilityExpression;
            set
            {
                if (setValue.VisibilityExpression == value) return;

                setValue.VisibilityExpression = value;
                RaisePropertyChanged(() => VisibilityExpression);
            }
        }

        public override bool Equals(object obj)
        {
            return obj is SetValueViewModel other && ReferenceEquals(other.setValue, setValue);
        }

        public override int GetHashCode()
        {
            return setValue.GetHashCode();
        }
    }
}
