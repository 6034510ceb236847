/*
 * Wraps a StringType model so its Length can be bound. The setter writes to the model and raises a
 * change only when the value differs.
 */
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public class StringTypeViewModel : DataTypeViewModel
    {
        /// <summary>
        /// The same instance passed to the base constructor, kept typed so Length can be reached.
        /// </summary>
        internal StringType stringType;

        public StringTypeViewModel(StringType stringType) : base(stringType)
        {
            this.stringType = stringType;
        }

        public int Length
        {
            get { return stringType.Length; }
            set
            {
                if (stringType.Length == value)
                {
                    return;
                }
                stringType.Length = value;
                RaisePropertyChanged(nameof(Length));
            }
        }
    }
}
