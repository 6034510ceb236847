/*
 * Builds a SignalInfo from the command's properties, wraps it in a view model, appends it to
 * Portal's Signals and returns it. Portal must be set before Execute.
 */
using System;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class CreatePortalSignalInfoCommand : Command<SignalInfoViewModel>
    {
        private SignalInfoViewModel _info;

        public PortalInfoViewModel Portal { get; set; }
        public string SignalName { get; set; }
        public DataType DataType { get; set; }
        public string ShortForm { get; set; }
        public int DefaultValue { get; set; }
        public bool IsHidden { get; set; }
        public Guid Guid { get; set; }
        public string ExpressionString { get; set; }

        public override void Execute()
        {
            CreateSignalInfo();
            AddSignalInfoToPortal();
            Result = _info;
        }
        
        private void CreateSignalInfo()
        {
            _info = new SignalInfoViewModel(
                new SignalInfo
                {
                    Name = SignalName,
                    DataType = DataType,
                    ShortForm = ShortForm,
                    DefaultValue = DefaultValue,
                    IsHidden = IsHidden,
                    ExpressionString = ExpressionString,
                    Guid = (Guid == Guid.Empty) ? Guid.NewGuid() : Guid
                });
        }

        private void AddSignalInfoToPortal()
        {
            Portal.Signals.Add(_info);
        }
    }
}
