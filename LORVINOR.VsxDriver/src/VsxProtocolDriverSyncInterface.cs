/*
 * Declares the synchronous contract for a VSX-protocol device driver. It covers connecting over
 * TCP or serial links, reading and writing parameters, and transferring firmware and parameter
 * sets. It also covers pulling buffered data containers and log messages. Most operations return a
 * tuple that starts with a success flag and ends with an Error, with any payload in between. State
 * changes arrive through a firmware-state channel and two events.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Channels;
using System.Collections;
using LORVINOR.Types;
using LORVINOR.Foundation.VsxFactory;
using LORVINOR.Foundation.Communication.Vsx;
using LORVINOR.Foundation.Communication.Vsx.Message;

namespace LORVINOR.VsxDriver
{
    /// <summary>
    /// Each member has an explicit integer value, so the number a connection type converts to stays
    /// fixed even if the members are reordered.
    /// </summary>
    public enum SerialConnectionType : int { USB_SSI = 0, PROFIBUS = 1, PROFINET = 2, ETHERNET_IP = 3, RS485 = 4, CANOPEN = 5 }

    /// <summary>
    /// Extends IDisposable, so the caller owns each driver instance and releases it with Dispose or
    /// a using block.
    /// </summary>
    public interface IVsxProtocolDriverSync : IDisposable
    {
        /// <summary>
        /// Firmware state updates come through a System.Threading.Channels reader, which consumers
        /// drain with ReadAsync, TryRead or ReadAllAsync.
        /// </summary>
        ChannelReader<FirmwareState> FirmwareStateChannelReader { get; }

        /// <summary>
        /// This is the only settable property in the interface; every other property only reports
        /// state.
        /// </summary>
        int WaitTimeout { get; set; }

        int MissingContainerFramesCounter { get; }

        int MissingLogMessagesCounter { get; }

        int DynamicContainerQueueSize { get; }

        int NumberOfCachedContainers { get; }

        int LogMessageQueueSize { get; }

        /// <summary>
        /// The only Strategy inputs in this interface are the strategy parameters of the two
        /// grabber reset methods below.
        /// </summary>
        Strategy ContainerGrabberStrategy { get; }

        Strategy LogGrabberStrategy { get; }

        bool Connected { get; }

        event Action<string, string> OnDisconnect;

        event Action<DeviceStatusScope, List<StatusItem>> OnDeviceStatusReceived;

        (bool, Error) Connect(int timeout = 3000);

        (bool, Error) Disconnect();

        (bool, Error) ReConnectTcpDevice(string ipAddress, int port);

        (bool, Error) ReConnectSerialDevice(string serialPort, int baudrate, SerialConnectionType connectionType);

        (bool, Device, Error) GetDeviceInformation();

        (bool, float, Hashtable, Error) GetFeatureList();

        (bool, List<Parameter>, Error) GetParameterList();

        (bool, object, Error) GetSingleParameterValue(Parameter parameter);

        (bool, object, Error) GetSingleParameterValue(string parameterId);

        (bool, object, Error) GetSingleParameterValue(ushort settingsVersion, ushort configVersion, string configId, string parameterId);

        (bool, List<Parameter>, Error) SetSingleParameterValue(Parameter parameter, object value);

        (bool, List<Parameter>, Error) SetSingleParameterValue(string parameterId, object value);

        (bool, List<Parameter>, Error) SetSingleParameterValue(ushort settingsVersion, ushort configVersion, string configId, string parameterId, object value);

        (bool, Error) SendFirmware(string filename);

        (bool, Error) SetNetworkSettings(string ipAddress, string networkMask, string gateway);

        (bool, string, string, string, Error) SendTestSystemCommand(string command, string inputValue, int timeout = 3000);

        (bool, Error) DownloadParameterSet(string destinationFileName);

        (bool, Error) UploadParameterSet(string sourceFileName);

        (bool, Error) UploadParameterSet(List<Parameter> parameterSet);

        (bool, Error) SaveParameterSetOnDevice();

        (bool, List<Parameter>, Error) LoadParameterSetOnDevice();

        (bool, List<Parameter>, Error) LoadDefaultParameterSetOnDevice();

        /// <summary>
        /// When no strategy is given, OverwriteOldestData is used.
        /// </summary>
        void ResetDynamicContainerGrabber(int bufferSize, Strategy strategy = Strategy.OverwriteOldestData);

        (bool, IVsxDynamicContainer, int, Error) GetDynamicContainer(int timeoutMs = Timeout.Infinite, CancellationTokenSource cts = null);

        IVsxDynamicContainer GetCachedContainer(int pos);

        /// <summary>
        /// Unlike the container grabber reset, this one also takes an int typeMask alongside the
        /// buffer size and strategy.
        /// </summary>
        void ResetLogMessageGrabber(int bufferSize, int typeMask, Strategy strategy = Strategy.OverwriteOldestData);

        (bool, VsxLogMessage, int, Error) GetLogMessage(int timeoutMs = Timeout.Infinite, CancellationTokenSource cts = null);

        (bool, Error) UploadData(string filename);

        (bool, Error) SendXmlDataMessage(string xml);

        (bool, List<StatusItem>, Error) GetAllDeviceStatusData();

        (bool, Error) SubscribeToDeviceStatusData();

        (bool, Error) UnsubscribeToDeviceStatusData();
    }
}
