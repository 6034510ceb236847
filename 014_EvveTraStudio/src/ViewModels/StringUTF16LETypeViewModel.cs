/*
 * Wraps a StringUTF16LEType model so its MaxLength can be bound. The setter writes to the model
 * and raises a change only when the value differs.
 */
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public class StringUTF16LETypeViewModel : DataTypeViewModel
    {
        /// <summary>
        /// The same instance given to the base class, kept with its concrete type so MaxLength can
        /// be read and written.
        /// </summary>
        internal StringUTF16LEType stringType;

        public StringUTF16LETypeViewModel(StringUTF16LEType stringType) : base(stringType)
        {
            this.stringType = stringType;
        }

        public int MaxLength
        {
            get { return stringType.MaxLength; }
            set
            {
                if (stringType.MaxLength == value)
                {
                    return;
                }
                stringType.MaxLength = value;
                RaisePropertyChanged(nameof(MaxLength));
            }
        }
    }
}
