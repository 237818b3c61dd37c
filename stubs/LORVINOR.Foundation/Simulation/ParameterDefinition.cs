// Part of the stand-in for the sensor maker's communication library: the parameter set a simulated sensor carries.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORVINOR.Foundation.Protocol.Xml.Vsx;

namespace LORVINOR.Foundation.Simulation
{
    /// <summary>One parameter of a sensor's settings. Items are "Id:Name" pairs for enumerations. Level is the user level needed.</summary>
    internal sealed record ParameterDefinition(string Config, int ConfigSetId, string Id, string Name, ParameterTypes Type, ValueTypes Format,
        string Min, string Max, string Step, string Default, string Unit, int Level, bool Editable = true, bool Visible = true, string[] Items = null)
    {
        public IEnumerable<(string id, string name)> ItemPairs => (Items ?? new string[0]).Select(i => (i.Split(':')[0], i.Split(':')[1]));

        /// <summary>Checks a written value; returns null and the value as the sensor stores it, or the reason it is refused.</summary>
        public string Validate(string value, out string normalized)
        {
            normalized = null;
            var text = value?.Trim() ?? string.Empty;
            switch (Format)
            {
                case ValueTypes.Boolean:
                    normalized = text == "1" || text.ToLowerInvariant() == "true" ? "1" : text == "0" || text.ToLowerInvariant() == "false" ? "0" : null;
                    break;
                case ValueTypes.Integer16:
                case ValueTypes.Integer32:
                case ValueTypes.Integer64:
                case ValueTypes.Unsigned32:
                    if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) &&
                        number >= long.Parse(Min, CultureInfo.InvariantCulture) && number <= long.Parse(Max, CultureInfo.InvariantCulture) &&
                        (number - long.Parse(Min, CultureInfo.InvariantCulture)) % long.Parse(Step, CultureInfo.InvariantCulture) == 0)
                    {
                        normalized = number.ToString(CultureInfo.InvariantCulture);
                    }

                    break;
                case ValueTypes.Single:
                case ValueTypes.Double:
                    if ((double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var real) || double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out real)) &&
                        real >= double.Parse(Min, CultureInfo.InvariantCulture) && real <= double.Parse(Max, CultureInfo.InvariantCulture))
                    {
                        normalized = real.ToString("R", CultureInfo.InvariantCulture);
                    }

                    break;
                case ValueTypes.Enumeration:
                    normalized = ItemPairs.Any(i => i.id == text) ? text : null;
                    break;
                default:
                    normalized = text.Length <= 64 ? text : null;
                    break;
            }

            return normalized == null ? $"Value '{value}' is not valid for {Id} ({Format} {Min}..{Max} {string.Join("|", ItemPairs.Select(i => i.id))})" : null;
        }

        public static List<ParameterDefinition> For(string sensorType, string productName)
        {
            var stereo = sensorType == "SR3D_STEREO";
            var list = new List<ParameterDefinition>
            {
                Text("Identification", "VendorName", "Vendor name", "LORVINOR", false),
                Text("Identification", "VendorURL", "Vendor URL", "https://www.lorvinor.com", false),
                Text("Identification", "ProcutName", "Product name", productName, false),
                Text("Identification", "PartNumber", "Part number", stereo ? "SR3D-ST-1000" : "SR3D-TF-1000", false),
                Text("Identification", "ProductClass", "Product class", stereo ? "3D stereo camera" : "3D time-of-flight camera", false),
                Text("Identification", "SerialNumber", "Serial number", string.Empty, false),
                Text("Identification", "FirmwareVersion", "Firmware version", string.Empty, false),
                Text("Identification", "HardwareVersion", "Hardware version", "A2", false),
                Text("Identification", "ProtocolStackRevision", "Protocol stack revision", SimulatedSensor.XmlVersion.ToString("F1", CultureInfo.InvariantCulture), false),
                Text("Identification", "UniqueProductID", "Unique product ID", string.Empty, false),
                Text("Identification", "ApplicationSpecificTag", "Application specific tag", string.Empty, true),
                Text("Identification", "FunctionTag", "Function tag", string.Empty, true),
                Text("Identification", "LocationTag", "Location tag", string.Empty, true),
                Bool("Trigger", 2, "TriggerEnabled", "Trigger enabled", true),
                Enum("Trigger", 2, "TriggerSource", "Trigger source", "AutoTrigger", "AutoTrigger:Automatic", "Line1:Input line 1", "Software:Software"),
                Real("Trigger", 2, "AutoTriggerFrameRate", "Frame rate", 1, 30, 1, 10, "Hz"),
                Enum("Trigger", 2, "TriggerActivation", "Trigger activation", "RisingEdge", "RisingEdge:Rising edge", "FallingEdge:Falling edge"),
                Int("Trigger", 2, "TriggerSoftware", "Software trigger", 0, 1, 1, 0, string.Empty, visible: false),
                Int("Identification", 1, "GetLicenses", "Get licenses", 0, 1, 1, 0, string.Empty, visible: false),
                Int("Acquisition", 1, "ExposureTime", "Exposure time", 100, stereo ? 20000 : 2000, 100, stereo ? 4000 : 500, "us"),
            };
            if (stereo)
            {
                list.AddRange(new[]
                {
                    Int("Acquisition", 1, "Gain", "Gain", 1, 16, 1, 1, "x"),
                    Enum("Acquisition", 1, "Illumination", "Illumination", "Onboard", "None:None", "Onboard:Onboard LED", "Projector:Pattern projector"),
                    Int("StereoMatching", 1, "SGBMDisparityCount", "Disparity range", 64, 256, 64, 128, "px"),
                    Int("StereoMatching", 1, "SGBMOffset", "Minimum disparity", 0, 128, 1, 0, "px"),
                    Int("StereoMatching", 1, "SGBMPenalty1", "Penalty 1", 1, 255, 1, 10, string.Empty),
                    Int("StereoMatching", 1, "SGBMPenalty2", "Penalty 2", 1, 255, 1, 60, string.Empty),
                    Int("StereoMatching", 1, "SGBMUniqueness", "Uniqueness", 0, 100, 1, 10, "%"),
                    Bool("StereoMatching", 1, "SGBMEnableMedian", "Median filter", true),
                    Enum("Output", 1, "OutputMode", "Output mode", "DisparityCAndRectified", "DisparityC:Disparity", "DisparityCAndRaw:Disparity and raw",
                        "DisparityCAndRectified:Disparity and rectified", "LeftRaw:Left raw", "LeftRectified:Left rectified", "RightRaw:Right raw",
                        "RightRectified:Right rectified", "StereoRaw:Stereo raw", "StereoRectified:Stereo rectified", "CalibratedABC_Grid:Point cloud"),
                });
            }
            else
            {
                list.AddRange(new[]
                {
                    Enum("Acquisition", 1, "RangeMode", "Range mode", "Near", "Near:Near (up to 3 m)", "Far:Far (up to 6 m)"),
                    Enum("Acquisition", 1, "CameraMode", "Camera mode", "Standard", "Standard:Standard", "HighDynamicRange:High dynamic range"),
                    Enum("Acquisition", 1, "BinningMode", "Binning", "None", "None:None", "Binning2x2:2x2"),
                    Int("Acquisition", 1, "MinimumAmplitude", "Minimum amplitude", 0, 1000, 1, 20, string.Empty),
                    Bool("Filter", 1, "SpatialFilterEnabled", "Spatial filter", true),
                    Int("Filter", 1, "SpatialFilterStrength", "Spatial filter strength", 1, 5, 1, 2, string.Empty),
                    Int("Filter", 1, "TemporalFilter", "Temporal filter", 0, 9, 1, 0, string.Empty),
                    Bool("Filter", 1, "FlyingPixelFilterEnabled", "Flying pixel filter", true),
                    Enum("Output", 1, "OutputMode", "Output mode", "CalibratedABC_Grid_Amp", "CalibratedABC_Grid:Point cloud",
                        "CalibratedABC_Grid_Amp:Point cloud and amplitude", "CalibratedC:Depth", "CalibratedC_Amp:Depth and amplitude",
                        "DistAmp:Distance and amplitude", "Distance:Distance"),
                });
            }

            return list;
        }

        private static string S(double value) => value.ToString(CultureInfo.InvariantCulture);

        private static ParameterDefinition Text(string config, string id, string name, string value, bool editable) =>
            new ParameterDefinition(config, 1, id, name, ParameterTypes.TextField, ValueTypes.String, string.Empty, string.Empty, string.Empty, value, string.Empty, editable ? 2 : 5, editable);

        private static ParameterDefinition Bool(string config, int setId, string id, string name, bool value) =>
            new ParameterDefinition(config, setId, id, name, ParameterTypes.CheckBox, ValueTypes.Boolean, "0", "1", "1", value ? "1" : "0", string.Empty, 1);

        private static ParameterDefinition Int(string config, int setId, string id, string name, long min, long max, long step, long value, string unit, bool visible = true) =>
            new ParameterDefinition(config, setId, id, name, ParameterTypes.IntegerField, ValueTypes.Integer32, S(min), S(max), S(step), S(value), unit, 1, true, visible);

        private static ParameterDefinition Real(string config, int setId, string id, string name, double min, double max, double step, double value, string unit) =>
            new ParameterDefinition(config, setId, id, name, ParameterTypes.RealField, ValueTypes.Single, S(min), S(max), S(step), S(value), unit, 1);

        private static ParameterDefinition Enum(string config, int setId, string id, string name, string value, params string[] items) =>
            new ParameterDefinition(config, setId, id, name, ParameterTypes.DropDownList, ValueTypes.Enumeration, string.Empty, string.Empty, string.Empty, value, string.Empty, 1, Items: items);
    }
}
