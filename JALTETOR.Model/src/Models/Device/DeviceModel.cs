/*
 * Holds one sensor device's identity, network settings and status, and works out from the reported
 * firmware version and sensor type whether the firmware or the software needs updating. The
 * constructor maps the type string to an enum, stores the fields, then runs the firmware check and
 * the software check, and the firmware-change handler runs both again. Each check reads the first
 * two dot-separated parts of the version as integers and treats any failure there as needing an
 * update. Only the firmware check changes Status, turning Ok into Warning.
 */
using System;

namespace JALTETOR.Model.Models.Device
{
    public class DeviceModel : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly Version MINIMUM_FIRMWARE_VERSION = Version.Parse(input: "0.2.2");

        public string FirmwareVersion { get; internal set; }

        public string Gateway { get; set; }

        public string IpAddress { get; set; }

        public bool IsStereo { get => Type == Sensortype.SR3D_STEREO; }

        public bool IsToF { get => Type == Sensortype.SR3D_TOF; }

        public string MacAddress { get; }

        public string Name { get; }

        public bool NeedsFirmwareUpdate { get; set; } = false;

        public bool NeedsSoftwareUpdate { get; set; } = false;

        public string NetworkMask { get; set; }

        /// <summary>
        /// Status and StatusDescription can be rewritten by CheckFirmwareUpdate when the firmware
        /// is judged outdated.
        /// </summary>
        public DeviceStatus Status { get; set; }

        public string StatusDescription { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] // stored by name: the ctor reads it as a string
        public Sensortype Type { get; }
        public bool IsManuallyAdded { get; set; }
        public bool IsReachable { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public DeviceModel(string name, string type,
                           DeviceStatus status, string statusDescription,
                           string firmwareVersion, string macAddress, string ipAddress, string networkMask, string gateway)
        {
            Name = name;
            // Matching is exact and case-sensitive, so any other string, such as "sr3d_tof" or
            // null, gives UNKNOWN, and UNKNOWN makes both update flags true.
            switch (type)
            {
                case "SR3D_STEREO":
                    Type = Sensortype.SR3D_STEREO;
                    break;
                case "SR3D_TOF":
                    Type = Sensortype.SR3D_TOF;
                    break;
                default:
                    Type = Sensortype.UNKNOWN;
                    break;
            }
            Status = status;
            StatusDescription = statusDescription;
            FirmwareVersion = firmwareVersion;
            MacAddress = macAddress;
            IpAddress = ipAddress;
            NetworkMask = networkMask;
            Gateway = gateway;
            // Runs only after Type and Status are assigned, because the firmware check reads both
            // to set its flag and to decide whether to downgrade Status.
            CheckFirmwareUpdate();
            CheckSoftwareUpdate();
        }

        /// <summary>
        /// PropertyChanged.Fody calls this when FirmwareVersion changes (e.g. refreshed after a
        /// firmware update), so the update flags follow the version the device now reports.
        /// </summary>
        private void OnFirmwareVersionChanged()
        {
            CheckFirmwareUpdate();
            CheckSoftwareUpdate();
        }

        private void CheckFirmwareUpdate()
        {
            try
            {
                // A null version throws here, and a version with no dot fails when index 1 is
                // read, so both cases reach the catch and set the flag. For example, "0.2.2" gives
                // major 0, so both stereo and ToF sensors need a firmware update.
                var firmwareVersionParts = FirmwareVersion.Split('.');
                Int32 firmwareVersionMajor = Int32.Parse(s: firmwareVersionParts[0]);
                Int32 firmwareVersionMinor = Int32.Parse(s: firmwareVersionParts[1]);

                // Cleared before the switch so that a rerun after a version change can drop an
                // earlier true.
                NeedsFirmwareUpdate = false;
                switch (Type)
                {
                    case Sensortype.SR3D_STEREO:
                        if (firmwareVersionMajor < 1)
                            NeedsFirmwareUpdate = true;
                        break;
                    case Sensortype.SR3D_TOF:
                        if (firmwareVersionMajor < 1)
                            NeedsFirmwareUpdate = true;
                        break;
                    case Sensortype.UNKNOWN:
                        NeedsFirmwareUpdate = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                NeedsFirmwareUpdate = true;
            }

            // Only an Ok status is downgraded. Other statuses and their descriptions stay as they
            // are, and this check never raises a status back to Ok.
            if (Status == DeviceStatus.Ok && NeedsFirmwareUpdate == true)
            {
                Status = DeviceStatus.Warning;
                StatusDescription = "Firmware is outdated.";
            }
        }

        /// <summary>
        /// Sets only NeedsSoftwareUpdate and leaves Status alone, using the same rule as the
        /// firmware check when the version cannot be parsed.
        /// </summary>
        private void CheckSoftwareUpdate()
        {
            try
            {
                string[] firmwareVersionParts = FirmwareVersion.Split('.');
                Int32 firmwareVersionMajor = Int32.Parse(s: firmwareVersionParts[0]);
                Int32 firmwareVersionMinor = Int32.Parse(s: firmwareVersionParts[1]);
                NeedsSoftwareUpdate = false;
                switch (Type)
                {
                    case Sensortype.SR3D_STEREO:
                        // Major 2 or above, or minor 20 or above, sets the flag. For example,
                        // "1.25" gives true, "1.19" gives false and "2.0" gives true.
                        if (firmwareVersionMajor >= 2 || firmwareVersionMinor >= 20)
                            NeedsSoftwareUpdate = true;
                        break;
                    case Sensortype.SR3D_TOF:
                        // Same rule with a minor threshold of 10: "0.10" gives true and "0.9"
                        // gives false.
                        if (firmwareVersionMajor >= 2 || firmwareVersionMinor >= 10)
                            NeedsSoftwareUpdate = true;
                        break;
                    case Sensortype.UNKNOWN:
                        NeedsSoftwareUpdate = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                NeedsSoftwareUpdate = true;
            }
        }

        /// <summary>
        /// The constructor never produces the values after UNKNOWN. In both checks they fall to the
        /// default branch, so the flags stay false.
        /// </summary>
        public enum Sensortype
        {
            SR3D_STEREO,
            SR3D_TOF,
            UNKNOWN,
            Flow,
            Flat,
            torch_ToF_16Bit,
            torch_ToF_13Bit
        }
    }
}
