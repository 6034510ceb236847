/*
 * Holds one mutable pair of key and value strings, both settable after construction.
 */
namespace EvveTra.Can.Messaging
{
    public class PropertyData
    {
        public string Key { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Leaves Key and Value null until assigned.
        /// </summary>
        public PropertyData() { }

        public PropertyData(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
    }
}
