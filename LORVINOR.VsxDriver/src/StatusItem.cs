using LORVINOR.Foundation.Protocol.Xml.Vsx;
using System.Collections.Generic;

namespace LORVINOR.VsxDriver
{
    /// <summary>
    /// One device status value as read from a device status message (see CreateStatusItem). Time is the device time of the
    /// item's last change, SensorTime the device time of the message.
    /// </summary>
    public class StatusItem
    {
        public ulong SensorTime { get; set; }
        public ulong Time { get; set; }
        public string ConfigurationClass { get; set; }
        public string StatusItemId { get; set; }
        public string Name { get; set; }
        public ushort SettingsVersion { get; set; }
        public ushort ConfigVersion { get; set; }
        public ValueTypes ValueType { get; set; }
        public object Value { get; set; }
        public List<ItemTuple> Items { get; set; } = new List<ItemTuple>();
    }
}
