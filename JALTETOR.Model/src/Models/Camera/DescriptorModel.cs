using LORVINOR.Foundation.Communication.Vsx.Data;
using System;
using System.Linq;

namespace JALTETOR.Model.Models.Camera

{ 
    /// <summary>
    /// Stereo calibration values read from a disparity descriptor message. Units follow the field
    /// comments: lengths in metres, positions and offsets in pixels.
    /// </summary>
    public class DisparityDescriptor
    {
        /// <summary>
        /// Camera focal length [m]
        /// </summary>
        public double FocalLength;

        /// <summary>
        /// Principle point horizontal position [px]
        /// </summary>
        public double PrincipalPointU;

        /// <summary>
        /// Principle point vertical position [px]
        /// </summary>
        public double PrincipalPointV;

        /// <summary>
        /// Distance between left and right camera lens in x direction [m]
        /// </summary>
        public double Baseline;

        /// <summary>
        /// Horizontal offset of the left rectified image to the disparity image [px]
        /// </summary>
        public double OffsetLeftRectifiedToDisparityU;

        /// <summary>
        /// Vertical offset of the left rectified image to the disparity image [px]
        /// </summary>
        public double OffsetLeftRectifiedToDisparityV;
    }

    /// <summary>
    /// Sensor pose as a quaternion plus translation. The matrix is taken from the message as it
    /// stands and is not rebuilt from the other seven fields here, so changing those fields does
    /// not update it.
    /// </summary>
    public class Transformation
    {
        /// <summary>
        /// Homogeneous transformation quaternion
        /// </summary>
        public double QuaternionQ0;

        /// <summary>
        /// Homogeneous transformation quaternion
        /// </summary>
        public double QuaternionQ1;

        /// <summary>
        /// Homogeneous transformation quaternion
        /// </summary>
        public double QuaternionQ2;

        /// <summary>
        /// Homogeneous transformation quaternion
        /// </summary>
        public double QuaternionQ3;

        /// <summary>
        /// Homogeneous transformation translation
        /// </summary>
        public double TranslationTX;

        /// <summary>
        /// Homogeneous transformation translation
        /// </summary>
        public double TranslationTY;

        /// <summary>
        /// Homogeneous transformation translation
        /// </summary>
        public double TranslationTZ;

        /// <summary>
        /// Gets the transformation matrix that can be used to convert points from the next space to the previous space.
        /// Eg: Camera space to world space 
        /// </summary>
        public System.Numerics.Matrix4x4 TransformationMatrix;
    }

    /// <summary>
    /// Per-image capture details copied from a capture information message. Trigger, parameter and
    /// job ids let an image be matched to the trigger, scan parameters and job run that produced
    /// it.
    /// </summary>
    public class CaptureInformation
    {
        /// <summary>
        /// Tells which trigger caused an acquisition of this image. Can be used to associate images with the correct trigger signals
        /// </summary>
        public UInt64 TriggerCounter;

        /// <summary>
        /// Tells which parameter id was used to capture an image. Can be used to associate images with the correct scan parameters
        /// </summary>
        public UInt64 ParameterId;

        /// <summary>
        /// Tells which job caused an acquisition of this image. Can be used to associate images with the correct job execution
        /// </summary>
        public UInt64 JobId;

        /// <summary>
        /// Tells the current value of the rotary encoder (as a number of counts)
        /// </summary>
        public Int64 RotaryEncoder;

        /// <summary>
        /// Internal module/sensor frame counter. Increments for each acquisition
        /// </summary>
        public UInt64 FrameCounter;
        /// <summary>
        /// <para>Internal module microsecond timer value. Corresponding values between two images allow for estimation of velocity.
        /// Must be calibrated against the absolute time difference to meaningfully estimate velocity.</para>
        /// <para>This value is invalided during startup (1 minute) and after the internal debug system is activated </para>
        /// </summary>
        public UInt64 Timestamp;

        /// <summary>
        /// Exposure time that was set when image was captured in microseconds. For a 3D module this is the requested time!
        /// </summary>
        public UInt32 ExposureTime;

        /// <summary>
        /// Exposure gain that was set when image was captured
        /// </summary>
        public UInt32 Gain;

        /// <summary>
        /// External illumination flags, which illumination LEDs/sources were activated when capturing an image
        /// </summary>
        public byte Illumination;

        /// <summary>
        /// The source of the trigger that acquired the image
        /// </summary>
        public byte TriggerSource;
    }

    /// <summary>
    /// File transferred from the device. Contents stay base64 text and are not decoded here.
    /// </summary>
    public class DeviceFile
    {
        /// <summary>
        /// Status of the file (uint32)
        /// </summary>
        public uint Status;

        /// <summary>
        /// Absolute path to file
        /// </summary>
        public string Path;
        /// <summary>
        /// Mime type of the file data
        /// </summary>
        public string MimeType;

        /// <summary>
        /// Content of the file (base64 encoded)
        /// </summary>
        public string Contents;
    }

    /// <summary>
    /// Image with the scaling needed to turn pixel values and positions into physical units. Pixel
    /// coordinate to mm: offset plus index times CoordinateScale, for example offset -10 with scale
    /// 0.5 gives pixel 4 at -10 + 4 * 0.5 = -8 mm. Data and FloatData reference the message arrays
    /// and are not copied.
    /// </summary>
    public class Image : IDisposable
    {
        /// <summary>
        /// Image pixel data type format
        /// </summary>
        public ImageFormat Format;

        /// <summary>
        /// Image width in pixels
        /// </summary>
        public int Width;

        /// <summary>
        /// Image height in pixels
        /// </summary>
        public int Height;

        /// <summary>
        /// Number of bytes from starting point in one row of image to starting point in next row of image
        /// </summary>
        public int LinePitch;

        /// <summary>
        /// Image capture frame counter. Increments for each capture.
        /// </summary>
        public UInt64 FrameCounter;

        /// <summary>
        /// The distance between two points in pixel coordinates. This is used to map a distance between two points in pixels to
        /// a distance between two points in millimeters (if the pixels were saved as raw float values)
        /// Example: An image is 1000 pixels wide. It shows an area of 500mm that was scanned through 2000 profiles. The
        /// horizontal coordinate scale therefore is 0.5mm (500mm/1000pixels) from pixel to pixel and 4mm (500mm/2000profiles)
        /// from scan position to scan position. Note its determined by the scan speed of the moving part
        /// </summary>
        public double CoordinateScale;

        /// <summary>
        /// <para>The offset of the current coordinate origin from the module origin in pixels. This is used to interpret the pixel
        /// coordinates as relative coordinates in millimeters (mm) in the correct space.</para>
        /// <para>Example: CoordinateOffset = -10.0 means that pixel point 0,0 is 10mm (=10*CoordinateScale) in the negative
        /// direction away from the origin (rotated by image rotation)</para>
        /// </summary>
        public double CoordinateOffset;

        /// <summary>
        /// The minimum value that can be represented / has been measured in this image. All pixels should be in the range
        /// from AxisMin to AxisMax
        /// </summary>
        public double AxisMin;

        /// <summary>
        /// The maximum value that can be represented / has been measured in this image. All pixels should be in the range
        /// from AxisMin to AxisMax
        /// </summary>
        public double AxisMax;

        /// <summary>
        /// <para>The value used to represent invalid pixels. Is used in images where each pixel should represent a physical
        /// value, rather than only a relative value. Can be used to filter spurious peaks (especially when using MeanScaled8
        /// format) and to interpolate data over these invalid pixels. </para>
        /// <para>Note: the invalid value still needs AxisMin and AxisMax to calculate the correct interpolated value</para>
        /// </summary>
        public double InvalidDataValue;

        /// <summary>
        /// Image pixel data. The width of the individual pixels and their encoding depends on the Format parameter.
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Array to maintain double image pixel data
        /// </summary>
        public float[] FloatData;

        /// <summary>
        /// Only drops the references to the pixel arrays so they can be collected; other fields
        /// keep their values, and the object can still be read after disposal.
        /// </summary>
        public void Dispose()
        {
            Data = null;
            FloatData = null;
        }
    }
}
