// Stand-in for the message types of the sensor maker's communication library (LORVINOR.Foundation.Communication.Vsx.Message/.Data):
// the dynamic container a sensor sends per frame and the messages it holds, written from what the driver and the model read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using LORVINOR.Foundation.Communication.Vsx.Data;

namespace LORVINOR.Foundation.Communication.Vsx.Data
{
    public enum VsxMessageType { DynamicContainer, ImageData2, DisparityDescriptor, DisparityDescriptor2, Transformation, CaptureInformation, File, LogMessage }
}

namespace LORVINOR.Foundation.Communication.Vsx.Message
{
    /// <summary>How a grabber queue behaves when it is full.</summary>
    public enum Strategy
    {
        /// <summary>No data is thrown away that was queued: new items are dropped while the queue is full.</summary>
        SaveStrategy,
        /// <summary>A reader gets the newest item; older queued items are dropped (counted as missing).</summary>
        PreferNewestMessages,
        /// <summary>FIFO; a new item overwrites the oldest one when the queue is full.</summary>
        OverwriteOldestData,
    }

    public interface IVsxMessage
    {
        VsxMessageType MessageType { get; }
    }

    public interface IVsxDynamicContainer : IVsxMessage, IDisposable, ICloneable
    {
        bool ContainsMessage(string tag);
        IVsxMessage GetMessage(string tag);
    }

    /// <summary>A frame of the sensor: messages under tag names (LeftRaw, DisparityC, CaptureInfo, ...).</summary>
    public class VsxDynamicContainer : IVsxDynamicContainer
    {
        private readonly Dictionary<string, IVsxMessage> _messages = new Dictionary<string, IVsxMessage>();

        public VsxMessageType MessageType => VsxMessageType.DynamicContainer;
        public IEnumerable<string> Tags => _messages.Keys;
        public bool ContainsMessage(string tag) => _messages.ContainsKey(tag);
        public IVsxMessage GetMessage(string tag) => _messages.TryGetValue(tag, out var message) ? message : null;
        public void Add(string tag, IVsxMessage message) => _messages[tag] = message;

        public object Clone()
        {
            var clone = new VsxDynamicContainer();
            foreach (var pair in _messages)
            {
                clone.Add(pair.Key, pair.Value);
            }

            return clone;
        }

        public void Dispose() => _messages.Clear();
    }

    /// <summary>
    /// An image: pixels in ImageData (Format is a GenICam pixel format number, e.g. Mono8 17301505, Mono16 17825799,
    /// Coord3D_C16 17825976), LinePitch bytes per line. Coordinates are raw * CoordinateScale + CoordinateOffset.
    /// </summary>
    public class VsxImageData2Message : IVsxMessage
    {
        public VsxMessageType MessageType => VsxMessageType.ImageData2;
        public int Format { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int LinePitch { get; set; }
        public ulong FrameCounter { get; set; }
        public double CoordinateScale { get; set; } = 1d;
        public double CoordinateOffset { get; set; }
        public double AxisMin { get; set; }
        public double AxisMax { get; set; }
        public double InvalidDataValue { get; set; }
        public byte[] ImageData { get; set; }
        public float[] ImageDataFloats { get; set; }
    }

    public class VsxDisparityDescriptorMessage : IVsxMessage
    {
        public virtual VsxMessageType MessageType => VsxMessageType.DisparityDescriptor;
        public double FocalLength { get; set; }
        public double PrincipalPointU { get; set; }
        public double PrincipalPointV { get; set; }
        public double Baseline { get; set; }
    }

    public class VsxDisparityDescriptor2Message : VsxDisparityDescriptorMessage
    {
        public override VsxMessageType MessageType => VsxMessageType.DisparityDescriptor2;
        public double OffsetLeftRectifiedToDisparityU { get; set; }
        public double OffsetLeftRectifiedToDisparityV { get; set; }
    }

    public class VsxTransformationMessage : IVsxMessage
    {
        public VsxMessageType MessageType => VsxMessageType.Transformation;
        public double QuaternionQ0 { get; set; } = 1d;
        public double QuaternionQ1 { get; set; }
        public double QuaternionQ2 { get; set; }
        public double QuaternionQ3 { get; set; }
        public double TranslationTX { get; set; }
        public double TranslationTY { get; set; }
        public double TranslationTZ { get; set; }

        /// <summary>Rotation of the (normalised) quaternion q0 + q1 i + q2 j + q3 k followed by the translation (row-vector convention).</summary>
        public Matrix4x4 GetTransformationMatrix()
        {
            var rotation = Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion((float)QuaternionQ1, (float)QuaternionQ2, (float)QuaternionQ3, (float)QuaternionQ0)));
            rotation.Translation = new Vector3((float)TranslationTX, (float)TranslationTY, (float)TranslationTZ);
            return rotation;
        }
    }

    public class VsxCaptureInformationMessage : IVsxMessage
    {
        public VsxMessageType MessageType => VsxMessageType.CaptureInformation;
        public ulong TriggerCtr { get; set; }
        public ulong ParameterId { get; set; }
        public ulong JobId { get; set; }
        public long RotaryEncoder { get; set; }
        public ulong FrameCounter { get; set; }
        public ulong Timestamp { get; set; }
        public uint ExposureTime { get; set; }
        public uint Gain { get; set; }
        public byte Illumination { get; set; }
        public byte TriggerSource { get; set; }
    }

    public class VsxFileMessage : IVsxMessage
    {
        public VsxMessageType MessageType => VsxMessageType.File;
        public uint Status { get; set; }
        public string Path { get; set; }
        public string MimeType { get; set; }
        public string Contents { get; set; }
    }

    public class VsxLogMessage : IVsxMessage
    {
        public VsxMessageType MessageType => VsxMessageType.LogMessage;
        public LORVINOR.Foundation.Protocol.Xml.Vsx.LogMessageTypes Type { get; set; }
        public string Text { get; set; }
    }
}
