/*
 * Wraps a model DataType for binding, exposing its name and the names registered in
 * DataType.RegisteredTypes.
 */
using System.Linq;
using System.Collections.Generic;

using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public class DataTypeViewModel : ViewModelBase
    {
        #region Fields

        internal DataType dataType;

        #endregion Fields

        #region Constructor

        public DataTypeViewModel(DataType dataType)
        {
            this.dataType = dataType;
        }

        #endregion Constructor

        #region Properties

        public string Name => dataType.Name;
        /// <summary>
        /// Copies the registry keys into a new list on every read.
        /// </summary>
        public List<string> DataTypeNames => DataType.RegisteredTypes.Keys.ToList();

        #endregion Properties
    }
}
