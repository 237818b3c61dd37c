// Stand-in for the file formats of the sensor maker's communication library: firmware files (only their header is read) and
// container files (SaveMessageToFile / UploadData). The real formats are not known; these are simple ones of this stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVINOR.Foundation.Communication.Vsx.Message;
using LORVINOR.Types;

namespace LORVINOR.Foundation.VsxFactory
{
    /// <summary>
    /// A firmware update file is a text header followed by any payload:
    /// line 1 "LORVINOR-FIRMWARE", then "SensorType=SR3D_STEREO" and "Version=major.minor[.revision[.build]]" lines, then
    /// optional "License.Bootloader=text" lines (Bootloader, Linux, Application): the licence texts the firmware brings.
    /// </summary>
    public class FirmwareFile
    {
        private const string Magic = "LORVINOR-FIRMWARE";

        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }
        public int VersionRevision { get; set; }
        public int VersionBuild { get; set; }
        public string SensorType { get; set; }
        public string Version => $"{VersionMajor}.{VersionMinor}.{VersionRevision}";
        public Dictionary<string, string> Licenses { get; } = new Dictionary<string, string>();

        public static (FirmwareFile file, string error) Read(string fileName)
        {
            string[] lines;
            var licenses = new List<string>();
            try
            {
                using var reader = new StreamReader(fileName);
                lines = Enumerable.Range(0, 3).Select(_ => reader.ReadLine()?.Trim()).ToArray();
                for (var line = reader.ReadLine(); line?.StartsWith("License.") == true; line = reader.ReadLine())
                {
                    licenses.Add(line.Substring("License.".Length));
                }
            }
            catch (Exception e)
            {
                return (null, $"Cannot read firmware file: {e.Message}");
            }

            var header = lines.Skip(1).Where(l => l != null && l.Contains('=')).ToDictionary(l => l.Split('=')[0].Trim(), l => l.Split('=', 2)[1].Trim());
            var parts = header.TryGetValue("Version", out var version) ? version.Split('.') : Array.Empty<string>();
            var numbers = new int[4];
            if (lines[0] != Magic || !header.ContainsKey("SensorType") || parts.Length < 2 || parts.Length > 4 ||
                parts.Select((p, i) => int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i])).Any(ok => !ok))
            {
                return (null, $"{Path.GetFileName(fileName)} is no firmware update file.");
            }

            var file = new FirmwareFile { SensorType = header["SensorType"], VersionMajor = numbers[0], VersionMinor = numbers[1], VersionRevision = numbers[2], VersionBuild = numbers[3] };
            licenses.Where(l => l.Contains('=')).ToList().ForEach(l => file.Licenses[l.Split('=')[0].Trim()] = l.Split('=', 2)[1].Trim());
            return (file, string.Empty);
        }
    }

    /// <summary>
    /// Container file: XML, one element per message named after its class with a Tag attribute, the message's properties as
    /// attributes (invariant culture) and the pixel data as base64 text.
    /// </summary>
    internal static class ContainerFile
    {
        private const string Root = "VsxContainer";

        public static (bool state, Error error) Write(string fileName, IVsxMessage message)
        {
            var container = message as VsxDynamicContainer;
            var messages = container == null ? new[] { ("Message", message) } : container.Tags.Select(t => (t, container.GetMessage(t))).ToArray();
            if (message == null || messages.Any(m => m.Item2 == null))
            {
                return (false, new Error { Id = ErrorId.NullParameterError, Message = "No message to save." });
            }

            try
            {
                new XElement(Root, messages.Select(m => ToElement(m.Item1, m.Item2))).Save(fileName);
            }
            catch (Exception e)
            {
                return (false, new Error { Id = ErrorId.DownloadError, Message = e.Message });
            }

            return (true, new Error());
        }

        public static (VsxDynamicContainer container, string error) Read(string fileName)
        {
            try
            {
                var root = XElement.Load(fileName);
                if (root.Name != Root)
                {
                    return (null, $"{Path.GetFileName(fileName)} is no container file.");
                }

                var container = new VsxDynamicContainer();
                foreach (var element in root.Elements())
                {
                    var type = typeof(IVsxMessage).Assembly.GetType(typeof(IVsxMessage).Namespace + "." + element.Name.LocalName, true);
                    var message = (IVsxMessage)Activator.CreateInstance(type);
                    foreach (var property in type.GetProperties().Where(p => p.CanWrite))
                    {
                        var text = property.PropertyType.IsArray ? element.Element(property.Name)?.Value : (string)element.Attribute(property.Name);
                        if (!string.IsNullOrEmpty(text))
                        {
                            property.SetValue(message, FromText(property.PropertyType, text));
                        }
                    }

                    container.Add((string)element.Attribute("Tag"), message);
                }

                return (container, string.Empty);
            }
            catch (Exception e)
            {
                return (null, $"Cannot read container file: {e.Message}");
            }
        }

        private static XElement ToElement(string tag, IVsxMessage message)
        {
            var element = new XElement(message.GetType().Name, new XAttribute("Tag", tag));
            foreach (var property in message.GetType().GetProperties().Where(p => p.CanWrite))
            {
                var value = property.GetValue(message);
                if (value is byte[] bytes)
                {
                    element.Add(new XElement(property.Name, Convert.ToBase64String(bytes)));
                }
                else if (value is float[] floats)
                {
                    element.Add(new XElement(property.Name, Convert.ToBase64String(floats.SelectMany(BitConverter.GetBytes).ToArray())));
                }
                else if (value != null)
                {
                    element.Add(new XAttribute(property.Name, Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
            }

            return element;
        }

        private static object FromText(Type type, string text)
        {
            if (type == typeof(byte[]))
            {
                return Convert.FromBase64String(text);
            }

            if (type == typeof(float[]))
            {
                var bytes = Convert.FromBase64String(text);
                return Enumerable.Range(0, bytes.Length / 4).Select(i => BitConverter.ToSingle(bytes, 4 * i)).ToArray();
            }

            return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
