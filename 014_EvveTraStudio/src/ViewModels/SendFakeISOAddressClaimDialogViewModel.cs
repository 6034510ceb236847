using System.Windows.Input;
using EvveTra.Can;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// Sends an ISO address claim on the bus as if another device claimed the given address with
    /// the given NAME: the frame goes out as it is, with that source address, not the Studio's.
    /// </summary>
    public class SendFakeISOAddressClaimDialogViewModel : ViewModelBase
    {
        private readonly CommunicatorViewModel _communicator;

        public SendFakeISOAddressClaimDialogViewModel(CommunicatorViewModel communicator)
        {
            _communicator = communicator;
            SendCommand = new RelayCommand(Send, () => _communicator.IsOnline);
        }

        public byte SourceAddress { get; set; }

        public int UniqueNumber { get; set; }

        public int ManufacturerCode { get; set; }

        public byte DeviceInstance { get; set; }

        public byte DeviceFunction { get; set; }

        public byte DeviceClass { get; set; }

        public byte SystemInstance { get; set; }

        public byte IndustryGroup { get; set; }

        public bool SelfConfigurable { get; set; } = true;

        public ICommand SendCommand { get; }

        public void Send()
        {
            var claim = new IsoAddressClaimPg
            {
                SourceAddress = SourceAddress,
                UniqueNumber = UniqueNumber,
                ManufacturerCode = ManufacturerCode,
                DeviceInstance = DeviceInstance,
                DeviceFunction = DeviceFunction,
                DeviceClass = DeviceClass,
                SystemInstance = SystemInstance,
                IndustryGroup = IndustryGroup,
                SelfConfigurable = SelfConfigurable
            };

            _communicator.Communicator.Write(new CanFrame(claim.ToCanIdentifier(), claim.GetData(), true));
        }
    }
}
