using System;

namespace EvveTra.Studio.Model
{
    public class Property : ICloneable
    {
        public PropertyInfo PropertyInfo
        {
            get;
            set;
        }

        public Data Data
        {
            get;
            set;
        }

        #region Constructors

        /// <summary>
        /// Leaves PropertyInfo and Data null.
        /// </summary>
        public Property()
        {

        }

        /// <param name="info">The PropertyInfo associated to this Property</param>
        /// <param name="data">The Data value type of this Property. If null, then a new instance of the PropertyInfo's DefaultValue is created</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="info"/> is <c>null</c></exception>
        public Property(PropertyInfo info, Data data)
        {
            if (info == null)
            {
                throw new ArgumentException("info");
            }

            PropertyInfo = info;
            // The default is cloned rather than referenced, so properties built from the same info
            // do not share one Data.
            Data = data ?? (Data)PropertyInfo.DefaultValue.Clone();
        }

        public Property(PropertyInfo info) : this(info, null)
        {
        }

        #endregion

        #region Public Methods

        public object Clone()
        {
            Property clone = (Property)MemberwiseClone();
            // MemberwiseClone copies the Data reference, so it is replaced to give the copy its
            // own value, while PropertyInfo stays shared.
            clone.Data = (Data)Data.Clone();
            return clone;
        }

        #endregion
    }
}
