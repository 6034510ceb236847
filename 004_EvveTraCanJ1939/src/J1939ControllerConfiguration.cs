using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Infrastructure.Threading;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Adds handler lists, recurring actions and the NAME fields needed to run as an addressable
    /// controller.
    /// </summary>
    public class J1939ControllerConfiguration : J1939CommunicatorConfiguration
    {
        /// <summary>
        /// Separate from the base class lock; it guards only the four lists declared here.
        /// </summary>
        readonly ReaderWriterLockSlim _listLock = new ReaderWriterLockSlim();

        readonly List<IParameterGroupReceivedHandler> _receivedHandlers = new List<IParameterGroupReceivedHandler>();
        readonly List<IParameterGroupRequestHandler> _parameterGroupRequestHandlers = new List<IParameterGroupRequestHandler>();
        readonly List<IParameterGroupUpdateHandler> _updateHandlers = new List<IParameterGroupUpdateHandler>();
        readonly List<IRecurringActionHandler> _recurringActions = new List<IRecurringActionHandler>();

        readonly object _locker = new object();
        IJ1939CanCommunicator _canCommunicator;
        public byte DeviceInstance { get; set; }

        public byte SystemInstance { get; set; }

        /// <summary>
        /// Random by default, so two controllers with otherwise equal settings are unlikely to
        /// build the same NAME.
        /// </summary>
        int _managementUniqueNumber = new Random().Next();
        public int UniqueNumber
        {
            get => _managementUniqueNumber;
            set => _managementUniqueNumber = value;
        }

        int _managementManufacturerCode = 304;
        public int ManufacturerCode
        {
            get => _managementManufacturerCode;
            set => _managementManufacturerCode = value;
        }

        byte _deviceFunction = 0xFA;
        public byte DeviceFunction
        {
            get => _deviceFunction;
            set => _deviceFunction = value;
        }

        byte _industryGroup = 4;
        public byte IndustryGroup
        {
            get => _industryGroup;
            set => _industryGroup = value;
        }

        byte _deviceClass = 30;
        public byte DeviceClass
        {
            get => _deviceClass;
            set => _deviceClass = value;
        }

        bool _selfConfigurable = true;
        public bool SelfConfigurable
        {
            get => _selfConfigurable;
            set => _selfConfigurable = value;
        }

        public IEnumerable<IParameterGroupReceivedHandler> ParameterGroupReceivedHandlers => _listLock.DoRead(() => _receivedHandlers.ToArray());
        public IEnumerable<IParameterGroupRequestHandler> ParameterGroupRequestHandlers => _listLock.DoRead(() => _parameterGroupRequestHandlers.ToArray());

        public IEnumerable<IParameterGroupUpdateHandler> ParameterGroupUpdateHandlers => _listLock.DoRead(() => _updateHandlers.ToArray());

        public IEnumerable<IRecurringActionHandler> RecurringActions => _listLock.DoRead(() => _recurringActions.ToArray());

        public J1939ControllerConfiguration(IParameterGroupFactory parameterGroupFactory) : base(parameterGroupFactory)
        {
        }

        /// <summary>
        /// Creates the communicator once per adapter and returns that instance while the adapter
        /// stays the same.
        /// </summary>
        public virtual IJ1939CanCommunicator GetCanCommunicatorInstance(ICanAdapter canAdapter)
        {
            lock (_locker)
            {
                if(_canCommunicator == null || _canCommunicator.CanAdapter != canAdapter)
                    _canCommunicator = new J1939CanCommunicator(this, canAdapter);

                return _canCommunicator;
            }
        }

        /// <summary>
        /// Wraps the delegate in a generic handler and returns it so the caller can remove it
        /// later.
        /// </summary>
        public IParameterGroupRequestHandler AddParameterGroupRequestHandler(Func<int, IParameterGroup, IEnumerable<IParameterGroup>> action)
        {
            var requestHandler = new GenericParameterGroupRequestHandler(action);
            _listLock.DoWrite(() => _parameterGroupRequestHandlers.Add(requestHandler));
            return requestHandler;
        }

        public IParameterGroupRequestHandler AddParameterGroupRequestHandler(Func<int, IParameterGroup, IParameterGroup> action)
        {
            var requestHandler = new GenericParameterGroupRequestHandler(action);
            _listLock.DoWrite(() => _parameterGroupRequestHandlers.Add(requestHandler));
            return requestHandler;
        }

        public void AddParameterGroupRequestHandler(IParameterGroupRequestHandler requestHandler)
        {
            _listLock.DoWrite(() => _parameterGroupRequestHandlers.Add(requestHandler));
        }

        /// <summary>
        /// Removes only the first matching entry, unlike the received handler removal, which
        /// removes all matches.
        /// </summary>
        public void RemoveParameterGroupRequestHandler(IParameterGroupRequestHandler requestHandler)
        {
            _listLock.DoWrite(() => _parameterGroupRequestHandlers.Remove(requestHandler));
        }

        public IParameterGroupRequestHandler GetParameterGroupRequestHandlerByType(Type handlerType)
            => _listLock.DoRead(() => _parameterGroupRequestHandlers.FirstOrDefault(h => h.GetType() == handlerType));

        

        public void AddParameterGroupReceivedHandler(IParameterGroupReceivedHandler handler)
        {
            _listLock.DoWrite(() => _receivedHandlers.Add(handler));
        }

        public IParameterGroupReceivedHandler AddParameterGroupReceivedHandler(Action<IParameterGroup, SourceInfo, ParameterGroupReceivedContext> action)
        {
            var handler = new GenericParameterGroupReceivedHandler(action);
            _listLock.DoWrite(() => _receivedHandlers.Add(handler));
            return handler;
        }

        public void RemoveParameterGroupReceivedHandler(IParameterGroupReceivedHandler handler)
        {
            _listLock.DoWrite(() => _receivedHandlers.RemoveAll(h => h == handler));
        }

        public IParameterGroupReceivedHandler GetParameterGroupReceivedHandlerByType(Type handlerType)
            => _listLock.DoRead(() => _receivedHandlers.FirstOrDefault(h => h.GetType() == handlerType));
        
        

        public IParameterGroupUpdateHandler AddParameterGroupUpdateHandler(Action<IParameterGroup, ParameterGroupUpdateContext> action)
        {
            var handler = new GenericParameterGroupUpdatedHandler(action);
            _listLock.DoWrite(() => _updateHandlers.Add(handler));
            return handler;
        }

        public void AddParameterGroupUpdateHandler(IParameterGroupUpdateHandler updateHandler)
        {
            _listLock.DoWrite(() => _updateHandlers.Add(updateHandler));
        }

        public void RemoveParameterGroupUpdateHandler(IParameterGroupUpdateHandler updateHandler)
        {
            _listLock.DoWrite(() => _updateHandlers.Remove(updateHandler));
        }

        public IParameterGroupUpdateHandler GetParameterGroupUpdateHandlerByType(Type handlerType)
            => _listLock.DoRead(() => 
                _updateHandlers.FirstOrDefault(h => h.GetType() == handlerType));



        /// <summary>
        /// Returns the wrapper so the caller can pass it to RemoveRecurringAction.
        /// </summary>
        public IRecurringActionHandler AddReccuringAction(Action action, TimeSpan recurringInterval)
        {
            var scheduledAction = new GenericReccuringActionHandler(action, recurringInterval);
            _listLock.DoWrite(() => _recurringActions.Add(scheduledAction));
            return scheduledAction;
        }

        public void AddRecurringAction(IRecurringActionHandler action)
        {
            _listLock.DoWrite(() => _recurringActions.Add(action));
        }

        public void RemoveRecurringAction(IRecurringActionHandler action)
        {
            _listLock.DoWrite(() => _recurringActions.RemoveAll(a => a == action));
        }

        public IRecurringActionHandler GetRecurringActionByType(Type recurringActionType)
            => _listLock.DoRead(() => _recurringActions.FirstOrDefault(h => h.GetType() == recurringActionType));
        

        /// <summary>
        /// Store the NAME in LSB first method. 
        /// </summary>
        public ulong GetNAME()
        {
            // Packs the fields into eight bytes, least significant first. The unique number fills
            // 21 bits: bytes 0 and 1 hold its low 16 bits, and the low 5 bits of byte 2 hold bits
            // 16 to 20. The top 3 bits of byte 2 take the low 3 bits of the manufacturer code and
            // byte 3 takes the rest, so the default code 304 gives 0x00 and 0x26. Byte 7 holds the
            // system instance (4 bits), the industry group (3 bits) and the self configurable flag
            // in the top bit. With the defaults, industry group 4 and self configurable make 0xC0
            // plus the system instance.
            return BitConverter.ToUInt64(new[]
            {
                (byte)(UniqueNumber),
                (byte)(UniqueNumber >> 8),
                (byte)((ManufacturerCode& 0x7) << 5 | (UniqueNumber >> 16) & 0x1F),
                (byte)((ManufacturerCode) >> 3),
                DeviceInstance,
                DeviceFunction,
                (byte)( DeviceClass << 1 ),
                (byte)((SystemInstance&0xF) | ((IndustryGroup&0x7)<<4) | ((SelfConfigurable?1:0 )<<7))
            }, 0);
        }
    }
}
