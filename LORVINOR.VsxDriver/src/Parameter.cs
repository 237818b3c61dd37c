using LORVINOR.Foundation.Protocol.Xml.Vsx;
using System.Collections.Generic;
using System.Linq;

namespace LORVINOR.VsxDriver
{
    /// <summary>
    /// One device parameter as read from the device's settings XML (see CreateParameter). Value holds the typed value,
    /// as do Min, Max, Step and DefaultValue (null or "" when the device gave none).
    /// </summary>
    public class Parameter
    {
        public string ConfigId { get; set; }
        public string ParameterId { get; set; }
        public ushort SettingsVersion { get; set; }
        public ushort ConfigVersion { get; set; }
        public string Name { get; set; }
        public ParameterTypes Type { get; set; }
        public ValueTypes ValueType { get; set; }
        public bool Enable { get; set; }
        public bool Visible { get; set; }
        public object Min { get; set; }
        public object Max { get; set; }
        public object Step { get; set; }
        public object Value { get; set; }
        public object DefaultValue { get; set; }
        public string UserLevel { get; set; }
        public string Unit { get; set; }
        public List<ItemTuple> Items { get; set; } = new List<ItemTuple>();

        public Parameter Clone()
        {
            var clone = (Parameter)MemberwiseClone();
            clone.Items = Items?.Select(item => new ItemTuple(item.Id, item.Name)).ToList();
            return clone;
        }
    }
}
