// Stand-in for the XML protocol part of the sensor maker's communication library (LORVINOR.Foundation.Protocol.Xml[.Vsx]):
// the element/attribute/command names of the VSX XML messages and the status message of a firmware update.
namespace LORVINOR.Foundation.Protocol.Xml.Vsx
{
    public enum Elements { Parameter, Item, StatusItem, Settings, Configuration, VSX, Device }

    public enum Attributes { Id, Name, Type, Format, Value, SetId, Refreshable, Visible, MinValue, MaxValue, Step, Default, Level, Unit, Class, Time, Category }

    public enum FunctionAttributes { Command, Operator, Result }

    public enum ConstantValues { Constant, Accept }

    public enum Modifiers
    {
        ScopeConfiguration,
        LoadDataOnSensor,
        LoadFactorySettings,
        GetDeviceStatus,
        SubscribeDeviceStatus,
        UnsubscribeDeviceStatus,
        DeviceStatusGetItem,
        DeviceStatusNewItems,
        SetParametersOnSensor,
    }

    /// <summary>Tells what a full parameter set reply answers: a plain read (None), a load of the saved set or a factory reset.</summary>
    public enum DataModifier { None = 0, LoadSettingsFromSensor, SetSensorToFactory }

    public enum ParameterTypes { CheckBox, TextField, IntegerField, RealField, DropDownList, DropDownListGrouped, DropDownListResponsive }

    public enum ValueTypes { Boolean, Integer16, Integer32, Integer64, Unsigned32, Single, Double, Enumeration, String }

    [System.Flags]
    public enum LogMessageTypes { Info = 1, Error = 2 }

    /// <summary>Keys of the feature table that answers a version request.</summary>
    public enum Features { RescueVersion }

    /// <summary>A status message of a firmware update, e.g. &lt;Msg Device Product Version Category Type State&gt;progress&lt;/Msg&gt;.</summary>
    public class StatusMessage
    {
        public enum State { OK = 0, ERROR = 1, RUNNING = 2 }

        public string Device { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string Progress { get; set; }
        public State CurrentState { get; set; }
    }
}
