// Part of the stand-in for the sensor maker's communication library: one simulated sensor, its state and how it answers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using LORVINOR.Foundation.Communication.Vsx.Message;
using LORVINOR.Foundation.Protocol.Xml.Vsx;
using LORVINOR.Foundation.VsxFactory;

namespace LORVINOR.Foundation.Simulation
{
    /// <summary>
    /// A sensor: network settings, a parameter set (current, saved on the sensor, factory defaults), a firmware version, device
    /// status items and a frame source that renders a container per trigger from the current parameters (see Scene).
    /// </summary>
    internal class SimulatedSensor
    {
        public const int Port = LORVINOR.Foundation.Protocol.Xml.XmlProtocol.VsxPort;
        public const float XmlVersion = 2.0f;
        public static readonly int[] Baudrates = { 9600, 19200, 38400, 57600, 115200 };

        private readonly object _lock = new object();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly List<PFVsxFactory> _clients = new List<PFVsxFactory>();
        private readonly HashSet<PFVsxFactory> _subscribers = new HashSet<PFVsxFactory>();
        private readonly List<ParameterDefinition> _definitions;
        private readonly Dictionary<string, (string value, ulong time)> _status = new Dictionary<string, (string, ulong)>();
        private readonly Dictionary<string, string> _pushed = new Dictionary<string, string>();
        private Dictionary<string, string> _values, _saved, _defaults;
        private Dictionary<string, string> _licenses = new Dictionary<string, string>();
        private CancellationTokenSource _running;
        private ulong _frameCounter, _parameterChanges;
        private bool _updating, _rebooting;

        public SimulatedSensor(int number, string ipAddress, string sensorType, string firmwareVersion, string rescueVersion)
        {
            RescueVersion = rescueVersion;
            IpAddress = ipAddress;
            NetworkMask = "255.0.0.0";
            Gateway = "127.0.0.254";
            SensorType = sensorType;
            FirmwareVersion = firmwareVersion;
            SerialPort = "SIM" + number;
            PhysicalAddress = new PhysicalAddress(new byte[] { 0x00, 0x50, 0xC2, 0x3D, (byte)sensorType.Sum(c => c), (byte)number });
            MacAddress = string.Join(":", PhysicalAddress.GetAddressBytes().Select(b => b.ToString("X2")));
            Name = $"{sensorType}-{number:D4}";
            _definitions = ParameterDefinition.For(sensorType, sensorType == "SR3D_STEREO" ? "SR3D Stereo" : "SR3D ToF");
            _defaults = _definitions.ToDictionary(d => d.Id, d => d.Default);
            _defaults["SerialNumber"] = PhysicalAddress.ToString();
            _defaults["UniqueProductID"] = $"{sensorType}-{PhysicalAddress}";
            _defaults["FirmwareVersion"] = firmwareVersion;
            _values = new Dictionary<string, string>(_defaults);
            _saved = new Dictionary<string, string>(_defaults);
        }

        public string IpAddress { get; private set; }
        public string NetworkMask { get; private set; }
        public string Gateway { get; private set; }
        public string MacAddress { get; }
        public PhysicalAddress PhysicalAddress { get; }
        public string Name { get; }
        public string SensorType { get; }
        public string FirmwareVersion { get; private set; }
        /// <summary>The version of the sensor's rescue system (null: it has none); a sensor with one takes firmware updates over it.</summary>
        public string RescueVersion { get; }
        public string SerialPort { get; }
        /// <summary>Sensor time in microseconds since it started.</summary>
        public ulong Time => (ulong)(_clock.ElapsedTicks * 1_000_000 / Stopwatch.Frequency);
        /// <summary>The text of the status page while a firmware update runs, otherwise null.</summary>
        public string FlashingStatus { get; private set; }
        /// <summary>While set, the replies that carry the parameter set (a read, a factory reset) are lost on the way.</summary>
        public bool LosesSettingsReplies { get; set; }

        public static bool IsLoopback(string ipAddress) => IPAddress.TryParse(ipAddress, out var address) && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && IPAddress.IsLoopback(address);

        public LORVINOR.Types.Device ToDevice() => new LORVINOR.Types.Device(PhysicalAddress, Port, IpAddress, Port.ToString(), NetworkMask, Gateway, MacAddress, Name, FirmwareVersion, SensorType, "VSX");

        /// <summary>False while the sensor reboots (rescue update): it takes no connection then.</summary>
        public bool Attach(PFVsxFactory client)
        {
            lock (_lock)
            {
                if (_rebooting)
                {
                    return false;
                }

                if (!_clients.Contains(client))
                {
                    _clients.Add(client);
                }

                if (_running == null)
                {
                    _running = new CancellationTokenSource();
                    var token = _running.Token;
                    Task.Run(() => Run(token));
                }
            }

            Log(LogMessageTypes.Info, "Client connected");
            return true;
        }

        public void Detach(PFVsxFactory client)
        {
            lock (_lock)
            {
                _clients.Remove(client);
                _subscribers.Remove(client);
                if (_clients.Count == 0)
                {
                    _running?.Cancel();
                    _running = null;
                }
            }
        }

        /// <summary>Drops every link (the simulation is reset or the sensor takes a new address).</summary>
        public void Shutdown(string reason = "Sensor switched off")
        {
            List<PFVsxFactory> clients;
            lock (_lock)
            {
                clients = _clients.ToList();
            }

            clients.ForEach(c =>
            {
                Detach(c);
                c.Dropped(reason);
            });
        }

        public void LoadSaved()
        {
            lock (_lock)
            {
                _values = new Dictionary<string, string>(_saved);
                _parameterChanges++;
            }

            Log(LogMessageTypes.Info, "Saved settings loaded");
        }

        public void LoadFactoryDefaults()
        {
            lock (_lock)
            {
                _values = new Dictionary<string, string>(_defaults);
                _saved = new Dictionary<string, string>(_defaults);
                _parameterChanges++;
            }

            Log(LogMessageTypes.Info, "Factory settings restored");
        }

        public void Save()
        {
            lock (_lock)
            {
                _saved = new Dictionary<string, string>(_values);
            }

            Log(LogMessageTypes.Info, "Settings saved");
        }

        public XmlNode DeviceNode() => ToXmlNode(new XElement(Elements.Device.ToString(), new XAttribute(Attributes.Type.ToString(), SensorType), new XAttribute(Attributes.Name.ToString(), Name), new XAttribute(Attributes.SetId.ToString(), 1)));

        /// <summary>The settings: a Settings element with one Configuration element per configuration, each holding its Parameter elements.</summary>
        public XmlNode SettingsNode() => ToXmlNode(Settings(_definitions, true));

        /// <summary>The settings with only the given configuration; null when the sensor has none of that id.</summary>
        public XmlNode ConfigurationNode(string configId)
        {
            var definitions = _definitions.Where(d => d.Config == configId).ToList();
            return definitions.Count == 0 ? null : ToXmlNode(Settings(definitions, true));
        }

        public (XmlNode node, string error) SingleParameterNode(string settingsVersion, string configVersion, string configId, string parameterId)
        {
            var (definition, error) = Find(settingsVersion, configVersion, configId, parameterId);
            return definition == null ? (null, error) : (ToXmlNode(Settings(new[] { definition }, true)), null);
        }

        /// <summary>Writes one parameter; returns why the value was refused, or null.</summary>
        public string SetParameter(string settingsVersion, string configVersion, string configId, string parameterId, string value)
        {
            var (definition, error) = Find(settingsVersion, configVersion, configId, parameterId);
            return definition == null ? Refused(error) : Apply(new[] { (definition, value) });
        }

        /// <summary>The parameter set as the VSX command that sets it again; only writable parameters up to the given user level.</summary>
        public XDocument ParameterFile(int level)
        {
            return new XDocument(Command(Modifiers.SetParametersOnSensor, Settings(_definitions.Where(d => d.Editable && d.Visible && d.Level <= level), false)));
        }

        /// <summary>Runs a VSX XML command (SetParametersOnSensor); returns why it was refused, or null.</summary>
        public string ExecuteXmlCommand(string xml)
        {
            try
            {
                var root = XElement.Parse(xml);
                var command = (string)root.Attribute(FunctionAttributes.Command.ToString());
                var device = root.Element(Elements.Device.ToString());
                if (root.Name != Elements.VSX.ToString() || command != Modifiers.SetParametersOnSensor.ToString() || device == null)
                {
                    return Refused($"Command {command ?? root.Name.LocalName} is not supported");
                }

                if ((string)device.Attribute(Attributes.Type.ToString()) != SensorType)
                {
                    return Refused($"Settings are for {(string)device.Attribute(Attributes.Type.ToString())}, this is a {SensorType}");
                }

                var writes = new List<(ParameterDefinition, string)>();
                foreach (var configuration in device.Descendants(Elements.Configuration.ToString()))
                {
                    foreach (var parameter in configuration.Elements(Elements.Parameter.ToString()))
                    {
                        var (definition, error) = Find((string)device.Attribute(Attributes.SetId.ToString()) ?? "1", (string)configuration.Attribute(Attributes.SetId.ToString()) ?? "1",
                            (string)configuration.Attribute(Attributes.Id.ToString()), (string)parameter.Attribute(Attributes.Id.ToString()));
                        if (definition == null)
                        {
                            return Refused(error);
                        }

                        writes.Add((definition, (string)parameter.Attribute(Attributes.Value.ToString())));
                    }
                }

                return Apply(writes);
            }
            catch (XmlException e)
            {
                return Refused($"Invalid XML: {e.Message}");
            }
        }

        /// <summary>Takes new network settings (addresses in 127.0.0.0/8 only) and drops every link; returns why they were refused, or null.</summary>
        public string SetNetwork(string ipAddress, string networkMask, string gateway)
        {
            if (!IsLoopback(ipAddress) || !IPAddress.TryParse(networkMask, out _) || !IPAddress.TryParse(gateway, out _))
            {
                return Refused($"Invalid network settings {ipAddress}/{networkMask} via {gateway} (the simulated network is 127.0.0.0/8)");
            }

            if (SimulatedSensors.All.Any(s => s != this && s.IpAddress == ipAddress))
            {
                return Refused($"Address {ipAddress} is in use");
            }

            IpAddress = ipAddress;
            NetworkMask = networkMask;
            Gateway = gateway;
            Shutdown($"Network settings changed to {ipAddress}");
            return null;
        }

        /// <summary>The sensor's test system knows one command: echo.</summary>
        public (string output, string status) TestSystem(string command, string input)
        {
            return command == "echo" ? (input ?? string.Empty, "OK") : ($"Unknown command '{command}'", "ERROR");
        }

        public void Subscribe(PFVsxFactory client, bool subscribe)
        {
            lock (_lock)
            {
                if (subscribe)
                {
                    _subscribers.Add(client);
                }
                else
                {
                    _subscribers.Remove(client);
                }
            }
        }

        /// <summary>
        /// The device status: Configuration elements (Class) with StatusItem elements; each item's Time is the sensor time of its
        /// last change. With changedOnly, only items changed since the last push to subscribers (null when none changed).
        /// </summary>
        public XmlNode StatusNode(bool changedOnly)
        {
            string state, temperature;
            lock (_lock)
            {
                var acquiring = _values["TriggerEnabled"] == "1";
                state = _updating ? "Updating" : acquiring ? "Acquiring" : "Idle";
                var lit = _values.TryGetValue("Illumination", out var illumination) ? illumination != "None" : true;
                temperature = (35.0 + (acquiring ? 0.2 * double.Parse(_values["AutoTriggerFrameRate"], CultureInfo.InvariantCulture) : 0) + (lit && acquiring ? 4.0 : 0)).ToString("F1", CultureInfo.InvariantCulture);
            }

            var items = new[]
            {
                ("System", "OperatingTime", "Operating time", ValueTypes.Unsigned32, (Time / 1_000_000).ToString(CultureInfo.InvariantCulture), (string[])null),
                ("System", "Temperature", "Temperature", ValueTypes.Single, temperature, null),
                ("System", "AcquisitionState", "Acquisition state", ValueTypes.Enumeration, state, new[] { "Idle", "Acquiring", "Updating" }),
                ("Acquisition", "FrameCounter", "Frames", ValueTypes.Integer64, _frameCounter.ToString(CultureInfo.InvariantCulture), null),
            };
            var root = new XElement("Status");
            lock (_lock)
            {
                foreach (var (itemClass, id, name, format, value, enumItems) in items)
                {
                    if (!_status.TryGetValue(id, out var last) || last.value != value)
                    {
                        _status[id] = (value, Time);
                    }

                    if (changedOnly && _pushed.TryGetValue(id, out var pushed) && pushed == value)
                    {
                        continue;
                    }

                    if (changedOnly)
                    {
                        _pushed[id] = value;
                    }

                    var configuration = root.Elements(Elements.Configuration.ToString()).FirstOrDefault(c => (string)c.Attribute(Attributes.Class.ToString()) == itemClass);
                    if (configuration == null)
                    {
                        root.Add(configuration = new XElement(Elements.Configuration.ToString(), new XAttribute(Attributes.Class.ToString(), itemClass), new XAttribute(Attributes.SetId.ToString(), 1)));
                    }

                    configuration.Add(new XElement(Elements.StatusItem.ToString(), new XAttribute(Attributes.Id.ToString(), id), new XAttribute(Attributes.Time.ToString(), _status[id].time),
                        new XAttribute(Attributes.Name.ToString(), name), new XAttribute(Attributes.Format.ToString(), format), new XAttribute(Attributes.Value.ToString(), value),
                        enumItems?.Select(i => new XElement(Elements.Item.ToString(), new XAttribute(Attributes.Id.ToString(), i), new XAttribute(Attributes.Name.ToString(), i)))));
                }
            }

            return changedOnly && !root.HasElements ? null : ToXmlNode(root);
        }

        /// <summary>
        /// Runs a firmware update from a file in the background; status messages go to the client, spaced out (see UpdateOverRescue for a
        /// sensor with a rescue system). The returned task ends when the file is over the link: the first status message comes before.
        /// </summary>
        public Task StartFirmwareUpdate(PFVsxFactory client, string fileName)
        {
            var sent = new TaskCompletionSource();
            Task.Run(async () =>
            {
                var step = SimulatedSensors.FirmwareStepMs;
                await Task.Delay(step);
                var (file, error) = FirmwareFile.Read(fileName);
                if (file != null && file.SensorType != SensorType)
                {
                    error = $"The firmware is for {file.SensorType}, this is a {SensorType}";
                }

                if (error != string.Empty)
                {
                    client.PushFirmwareStatus(FirmwareMessage(StatusMessage.State.ERROR, error), sent);
                    Log(LogMessageTypes.Error, error);
                    return;
                }

                if (RescueVersion != null)
                {
                    sent.SetResult();
                    await UpdateOverRescue(file, step);
                    return;
                }

                foreach (var progress in new[] { "Receiving file", "Verifying file", $"Flashing firmware {file.Version}" })
                {
                    lock (_lock)
                    {
                        _updating = true;
                        FlashingStatus = progress;
                    }

                    client.PushFirmwareStatus(FirmwareMessage(StatusMessage.State.RUNNING, progress), sent);
                    await Task.Delay(step);
                }

                Install(file);
                client.PushFirmwareStatus(FirmwareMessage(StatusMessage.State.OK, $"Firmware {file.Version} installed"));
            });
            return sent.Task;
        }

        /// <summary>
        /// The sensor drops its links and boots its rescue system (50 steps), which flashes the firmware in 100 steps while its status
        /// page shows the progress (FlashingStatus), then boots the new firmware (50 steps). It takes no connection meanwhile.
        /// </summary>
        private async Task UpdateOverRescue(FirmwareFile file, int step)
        {
            lock (_lock)
            {
                _rebooting = true;
            }

            Shutdown("Rebooting into the rescue system");
            await Task.Delay(50 * step);
            for (var percent = 0; percent < 100; percent++)
            {
                FlashingStatus = $"Flashing firmware {file.Version}: {percent}%";
                await Task.Delay(step);
            }

            Install(file);
            await Task.Delay(50 * step);
            lock (_lock)
            {
                _rebooting = false;
            }
        }

        private void Install(FirmwareFile file)
        {
            lock (_lock)
            {
                FirmwareVersion = file.Version;
                _licenses = file.Licenses;
                _values["FirmwareVersion"] = _saved["FirmwareVersion"] = _defaults["FirmwareVersion"] = file.Version;
                _updating = false;
                FlashingStatus = null;
            }

            Log(LogMessageTypes.Info, $"Firmware {file.Version} installed");
        }

        private string FirmwareMessage(StatusMessage.State state, string text)
        {
            return new XElement("Msg", new XAttribute("Device", Name), new XAttribute("Product", SensorType), new XAttribute("Version", FirmwareVersion),
                new XAttribute(Attributes.Category.ToString(), state == StatusMessage.State.ERROR ? LogMessageTypes.Error : LogMessageTypes.Info),
                new XAttribute(Attributes.Type.ToString(), "FirmwareUpdate"), new XAttribute("State", state), text).ToString();
        }

        private (ParameterDefinition definition, string error) Find(string settingsVersion, string configVersion, string configId, string parameterId)
        {
            var definition = _definitions.FirstOrDefault(d => d.Id == parameterId && d.Config == configId);
            if (definition == null)
            {
                return (null, $"No parameter {parameterId} in configuration {configId}");
            }

            return settingsVersion == "1" && configVersion == definition.ConfigSetId.ToString(CultureInfo.InvariantCulture)
                ? (definition, null)
                : (null, $"Version {settingsVersion}/{configVersion} of {configId} is unknown (sensor has 1/{definition.ConfigSetId})");
        }

        /// <summary>Writes all values or none; a software trigger fires a frame and clears itself, GetLicenses sends the licences.</summary>
        private string Apply(IEnumerable<(ParameterDefinition definition, string value)> writes)
        {
            var trigger = false;
            var licenses = false;
            lock (_lock)
            {
                var normalized = new List<(ParameterDefinition definition, string value)>();
                foreach (var (definition, value) in writes)
                {
                    var error = definition.Validate(value, out var stored);
                    if (error == null && !definition.Editable && stored != _values[definition.Id])
                    {
                        error = $"{definition.Id} is read-only";
                    }

                    if (error != null)
                    {
                        return Refused(error);
                    }

                    normalized.Add((definition, stored));
                }

                foreach (var (definition, value) in normalized.Where(w => _values[w.definition.Id] != w.value || w.definition.Id == "TriggerSoftware"))
                {
                    _values[definition.Id] = value;
                    _parameterChanges++;
                }

                if (_values["TriggerSoftware"] == "1")
                {
                    _values["TriggerSoftware"] = "0";
                    trigger = _values["TriggerEnabled"] == "1" && _values["TriggerSource"] == "Software";
                }

                licenses = _values["GetLicenses"] == "1";
                _values["GetLicenses"] = "0";
            }

            if (trigger)
            {
                Task.Run(() => Trigger(auto: false));
            }

            if (licenses)
            {
                Task.Run(SendLicenses);
            }

            return null;
        }

        private string Refused(string error)
        {
            Log(LogMessageTypes.Error, error);
            return error;
        }

        private void Log(LogMessageTypes type, string text)
        {
            var message = new VsxLogMessage { Type = type, Text = text };
            Clients().ForEach(c => c.Deliver(message));
        }

        private List<PFVsxFactory> Clients()
        {
            lock (_lock)
            {
                return _clients.ToList();
            }
        }

        /// <summary>Frame source (automatic trigger at AutoTriggerFrameRate) and status pushes (every 200 ms), while a client is connected.</summary>
        private async Task Run(CancellationToken token)
        {
            var nextFrame = _clock.Elapsed;
            var nextStatus = _clock.Elapsed;
            while (!token.IsCancellationRequested)
            {
                bool auto;
                double rate;
                lock (_lock)
                {
                    auto = _values["TriggerEnabled"] == "1" && _values["TriggerSource"] == "AutoTrigger" && !_updating;
                    rate = double.Parse(_values["AutoTriggerFrameRate"], CultureInfo.InvariantCulture);
                }

                if (!auto || nextFrame > _clock.Elapsed + TimeSpan.FromSeconds(1 / rate))
                {
                    nextFrame = _clock.Elapsed;
                }
                else if (_clock.Elapsed >= nextFrame)
                {
                    nextFrame += TimeSpan.FromSeconds(1 / rate);
                    Trigger(auto: true);
                }

                if (_clock.Elapsed >= nextStatus)
                {
                    nextStatus = _clock.Elapsed + TimeSpan.FromMilliseconds(200);
                    List<PFVsxFactory> subscribers;
                    lock (_lock)
                    {
                        subscribers = _subscribers.ToList();
                    }

                    var changed = subscribers.Count > 0 ? StatusNode(true) : null;
                    subscribers.ForEach(s => { if (changed != null) s.PushStatus(changed, Time); });
                }

                await Task.Delay(5).ConfigureAwait(false);
            }
        }

        /// <summary>A container with a file message per licence text the installed firmware brought (none: an empty container).</summary>
        private void SendLicenses()
        {
            var container = new VsxDynamicContainer();
            lock (_lock)
            {
                foreach (var license in _licenses)
                {
                    container.Add(license.Key, new VsxFileMessage { Path = $"/licenses/{license.Key}.txt", MimeType = "text/plain", Contents = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(license.Value)) });
                }
            }

            Clients().ForEach(c => c.Deliver((IVsxDynamicContainer)container.Clone()));
        }

        /// <summary>An automatic frame still being computed when the trigger is switched off is dropped.</summary>
        private void Trigger(bool auto)
        {
            Dictionary<string, string> values;
            ulong frame, changes;
            lock (_lock)
            {
                values = new Dictionary<string, string>(_values);
                frame = ++_frameCounter;
                changes = _parameterChanges;
            }

            var container = Scene.Render(SensorType, values, frame, changes, Time);
            lock (_lock)
            {
                if (auto && !(_values["TriggerEnabled"] == "1" && _values["TriggerSource"] == "AutoTrigger"))
                {
                    return;
                }

                Clients().ForEach(c => c.Deliver((IVsxDynamicContainer)container.Clone()));
            }
        }

        private XElement Settings(IEnumerable<ParameterDefinition> definitions, bool full)
        {
            lock (_lock)
            {
                return new XElement(Elements.Settings.ToString(), new XAttribute(Attributes.SetId.ToString(), 1),
                    definitions.GroupBy(d => d.Config).Select(g => new XElement(Elements.Configuration.ToString(),
                        new XAttribute(Attributes.Id.ToString(), g.Key), new XAttribute(Attributes.SetId.ToString(), g.First().ConfigSetId),
                        g.Select(d => full ? ParameterElement(d) : new XElement(Elements.Parameter.ToString(), new XAttribute(Attributes.Id.ToString(), d.Id), new XAttribute(Attributes.Value.ToString(), _values[d.Id]))))));
            }
        }

        private XElement ParameterElement(ParameterDefinition d)
        {
            return new XElement(Elements.Parameter.ToString(),
                new XAttribute(Attributes.Id.ToString(), d.Id), new XAttribute(Attributes.Name.ToString(), d.Name), new XAttribute(Attributes.Type.ToString(), d.Type),
                new XAttribute(Attributes.Format.ToString(), d.Format), new XAttribute(Attributes.Refreshable.ToString(), d.Editable ? "1" : "0"),
                new XAttribute(Attributes.Visible.ToString(), d.Visible ? "1" : "0"), new XAttribute(Attributes.MinValue.ToString(), d.Min),
                new XAttribute(Attributes.MaxValue.ToString(), d.Max), new XAttribute(Attributes.Step.ToString(), d.Step), new XAttribute(Attributes.Value.ToString(), _values[d.Id]),
                new XAttribute(Attributes.Default.ToString(), _defaults[d.Id]), new XAttribute(Attributes.Level.ToString(), d.Level), new XAttribute(Attributes.Unit.ToString(), d.Unit),
                d.ItemPairs.Select(i => new XElement(Elements.Item.ToString(), new XAttribute(Attributes.Id.ToString(), i.id), new XAttribute(Attributes.Name.ToString(), i.name))));
        }

        private XElement Command(Modifiers command, XElement settings)
        {
            return new XElement(Elements.VSX.ToString(), new XAttribute(FunctionAttributes.Command.ToString(), command), new XAttribute(FunctionAttributes.Operator.ToString(), ConstantValues.Constant),
                new XAttribute(FunctionAttributes.Result.ToString(), ConstantValues.Accept),
                new XElement(Elements.Device.ToString(), new XAttribute(Attributes.Type.ToString(), SensorType), new XAttribute(Attributes.Name.ToString(), Name), new XAttribute(Attributes.SetId.ToString(), 1), settings));
        }

        private static XmlNode ToXmlNode(XElement element)
        {
            var document = new XmlDocument();
            using (var reader = element.CreateReader())
            {
                document.Load(reader);
            }

            return document.DocumentElement;
        }
    }
}
