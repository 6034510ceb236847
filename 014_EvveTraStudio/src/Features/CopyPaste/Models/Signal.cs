namespace EvveTra.Studio.Features.CopyPaste.Models
{
    public class Signal
    {
        /// <summary>
        /// Signals are matched to a channel node's signals by this Id; Name only shows in messages.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public SignalInfo Info { get; set; }
    }

    public class SignalInfo
    {
        public string Name { get; set; }
        public string DataTypeName { get; set; }
    }

    public class Property
    {
        public uint InfoId { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
