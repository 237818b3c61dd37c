// Part of the stand-in for the sensor maker's communication library: the simulated sensors it talks to (in process, no sockets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORVINOR.Foundation.Communication.Vsx.Device;

namespace LORVINOR.Foundation.Simulation
{
    /// <summary>
    /// The simulated sensors "on the network". Which ones exist comes from the environment variable LORVINOR_SIMULATED_SENSORS
    /// (default "127.0.0.1=SR3D_STEREO@1.5.0;127.0.0.2=SR3D_TOF@0.9.0": entries "ip=SENSORTYPE[@firmware][+rescue]" split by ';',
    /// addresses in 127.0.0.0/8; "+rescue" gives the sensor a rescue system of that version, e.g. "+WWWWW").
    /// The n-th sensor also sits on the simulated serial port "SIMn" (SIM1, SIM2, ...).
    /// LORVINOR_SIMULATED_FIRMWARE_STEP_MS sets the spacing of firmware update status messages (default 100).
    /// </summary>
    public static class SimulatedSensors
    {
        private const string SensorsVariable = "LORVINOR_SIMULATED_SENSORS";
        private const string FirmwareStepVariable = "LORVINOR_SIMULATED_FIRMWARE_STEP_MS";
        public const string DefaultSensors = "127.0.0.1=SR3D_STEREO@1.5.0;127.0.0.2=SR3D_TOF@0.9.0";

        private static readonly object Lock = new object();
        private static List<SimulatedSensor> _sensors;

        internal static int FirmwareStepMs => int.TryParse(Environment.GetEnvironmentVariable(FirmwareStepVariable), out var ms) && ms >= 0 ? ms : 100;

        internal static IReadOnlyList<SimulatedSensor> All
        {
            get
            {
                lock (Lock)
                {
                    return _sensors ??= Create(Environment.GetEnvironmentVariable(SensorsVariable) ?? DefaultSensors);
                }
            }
        }

        internal static SimulatedSensor Find(string ipAddress) => All.FirstOrDefault(s => s.IpAddress == ipAddress);

        /// <summary>For tests: until the next Reset, the sensor's replies that carry its parameter set go missing, so such a request times out.</summary>
        public static void LoseSettingsReplies(string ipAddress) => Find(ipAddress).LosesSettingsReplies = true;

        internal static SimulatedSensor FindSerial(string portName) => All.FirstOrDefault(s => string.Equals(s.SerialPort, portName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Puts the simulation back to its start: every link is dropped, the sensors are built anew from <paramref name="sensors"/>
        /// (same format as LORVINOR_SIMULATED_SENSORS; null: the variable or the default), and the link settings go back to Ethernet.
        /// </summary>
        public static void Reset(string sensors = null)
        {
            lock (Lock)
            {
                _sensors?.ForEach(s => s.Shutdown());
                _sensors = Create(sensors ?? Environment.GetEnvironmentVariable(SensorsVariable) ?? DefaultSensors);
                TheSensor.Instance.CurrentProtocolType = TheSensor.ProtocolType.Ethernet;
            }
        }

        private static List<SimulatedSensor> Create(string setting)
        {
            return setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select((entry, index) =>
            {
                var rescue = entry.Split('+');
                var parts = rescue[0].Split('=', '@');
                if (parts.Length < 2 || rescue.Length > 2 || !SimulatedSensor.IsLoopback(parts[0]))
                {
                    throw new FormatException($"{SensorsVariable}: '{entry}' is no 'ip=SENSORTYPE[@firmware][+rescue]' with an address in 127.0.0.0/8");
                }

                return new SimulatedSensor(index + 1, parts[0], parts[1], parts.Length > 2 ? parts[2] : "1.5.0", rescue.Length > 1 ? rescue[1] : null);
            }).ToList();
        }
    }
}
