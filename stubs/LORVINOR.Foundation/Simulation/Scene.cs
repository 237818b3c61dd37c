// Part of the stand-in for the sensor maker's communication library: what a simulated sensor sees. A synthetic scene (a tilted
// floor, a box and a ball that moves from frame to frame) is rendered per frame with the sensor's current parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORVINOR.Foundation.Communication.Vsx.Message;

namespace LORVINOR.Foundation.Simulation
{
    internal static class Scene
    {
        // GenICam pixel formats
        private const int Mono8 = 17301505, Mono16 = 17825799, Coord3D_A16 = 17825974, Coord3D_B16 = 17825975, Coord3D_C16 = 17825976;
        private const ushort InvalidDisparity = 2048 * 16;
        private const double StereoFocalLength = 400, Baseline = 0.1;

        private static readonly Dictionary<string, string[]> Outputs = new Dictionary<string, string[]>
        {
            ["DisparityC"] = new[] { "DisparityC" },
            ["DisparityCAndRaw"] = new[] { "DisparityC", "LeftRaw", "RightRaw" },
            ["DisparityCAndRectified"] = new[] { "DisparityC", "LeftRectified" },
            ["LeftRaw"] = new[] { "LeftRaw" },
            ["LeftRectified"] = new[] { "LeftRectified" },
            ["RightRaw"] = new[] { "RightRaw" },
            ["RightRectified"] = new[] { "RightRectified" },
            ["StereoRaw"] = new[] { "LeftRaw", "RightRaw" },
            ["StereoRectified"] = new[] { "LeftRectified", "RightRectified" },
            ["CalibratedABC_Grid"] = new[] { "CalibratedA", "CalibratedB", "CalibratedC" },
            ["CalibratedABC_Grid_Amp"] = new[] { "CalibratedA", "CalibratedB", "CalibratedC", "Amplitude" },
            ["CalibratedC"] = new[] { "CalibratedC" },
            ["CalibratedC_Amp"] = new[] { "CalibratedC", "Amplitude" },
            ["DistAmp"] = new[] { "Distance", "Amplitude" },
            ["Distance"] = new[] { "Distance" },
        };

        public static VsxDynamicContainer Render(string sensorType, Dictionary<string, string> p, ulong frame, ulong parameterSet, ulong time)
        {
            var stereo = sensorType == "SR3D_STEREO";
            var tags = Outputs[p["OutputMode"]];
            var container = new VsxDynamicContainer();
            var exposure = int.Parse(p["ExposureTime"], CultureInfo.InvariantCulture);
            var gain = stereo ? int.Parse(p["Gain"], CultureInfo.InvariantCulture) : 1;
            var width = stereo ? 320 : p["BinningMode"] == "Binning2x2" ? 112 : 224;
            var height = stereo ? 240 : p["BinningMode"] == "Binning2x2" ? 86 : 172;
            var focal = stereo ? StereoFocalLength : 200.0 * width / 224;
            var ball = 0.72 + 0.09 * Math.Sin(frame * 0.1);

            if (stereo)
            {
                var light = p["Illumination"] == "None" ? 0.0 : 0.65;
                var projector = p["Illumination"] == "Projector";
                var minDisparity = int.Parse(p["SGBMOffset"], CultureInfo.InvariantCulture);
                var maxDisparity = minDisparity + int.Parse(p["SGBMDisparityCount"], CultureInfo.InvariantCulture);
                // gray value of the scene point seen at (x, y) of a camera, and the disparity there (left camera coordinates)
                byte Gray(double x, double y, bool right)
                {
                    var xLeft = right ? x + StereoFocalLength * Baseline / Depth(x / width, y / height, ball) : x;
                    var z = Depth(xLeft / width, y / height, ball);
                    var dots = projector && Hash((int)xLeft, (int)y, 0) < 0.15 ? 0.5 : 0.0;
                    var value = 255.0 * Albedo(xLeft / width, y / height, ball) * (0.35 + (light + dots) * (1.2 / z) * (1.2 / z)) * exposure / 8000.0 * gain;
                    return (byte)Math.Clamp(Math.Round(value + 4 * (Hash((int)x, (int)y, frame) - 0.5)), 0, 255);
                }

                // raw images show the lens distortion that the rectified ones have removed
                (double, double) Distort(int x, int y)
                {
                    double u = (x - width / 2.0) / width, v = (y - height / 2.0) / width, k = 1 + 0.2 * (u * u + v * v);
                    return (width / 2.0 + u * k * width, height / 2.0 + v * k * width);
                }

                foreach (var tag in tags.Where(t => t.EndsWith("Raw") || t.EndsWith("Rectified")))
                {
                    container.Add(tag, Image(width, height, 1, Mono8, frame, 0, 255, 0, (x, y) =>
                    {
                        var (xs, ys) = tag.EndsWith("Raw") ? Distort(x, y) : (x, y);
                        return Gray(xs, ys, tag.StartsWith("Right"));
                    }));
                }

                if (tags.Contains("DisparityC") || tags.Contains("CalibratedC"))
                {
                    var median = p["SGBMEnableMedian"] == "1";
                    var disparity = Image(width, height, 2, Coord3D_C16, frame, minDisparity, maxDisparity, InvalidDisparity, (x, y) =>
                    {
                        var d = StereoFocalLength * Baseline / Depth((double)x / width, (double)y / height, ball);
                        var gray = Gray(x, y, false);
                        var matched = d >= minDisparity && d < maxDisparity && x - d >= 0 && gray > 8 && gray < 250;
                        return matched ? (ushort)Math.Round(d * 16 + (median ? 0 : 8 * (Hash(x, y, frame + 7) - 0.5))) : InvalidDisparity;
                    });
                    disparity.CoordinateScale = 1 / 16.0;
                    if (tags.Contains("DisparityC"))
                    {
                        container.Add("DisparityC", disparity);
                        container.Add("DisparityDesc", new VsxDisparityDescriptor2Message { FocalLength = StereoFocalLength, PrincipalPointU = width / 2.0, PrincipalPointV = height / 2.0, Baseline = Baseline });
                    }
                    else
                    {
                        AddCoordinates(container, width, height, frame, focal, (x, y) =>
                        {
                            var raw = BitConverter.ToUInt16(disparity.ImageData, y * disparity.LinePitch + 2 * x);
                            return raw == InvalidDisparity || raw == 0 ? double.NaN : StereoFocalLength * Baseline / (raw / 16.0);
                        });
                    }
                }
            }
            else
            {
                var range = p["RangeMode"] == "Near" ? 3.0 : 6.0;
                var minimumAmplitude = int.Parse(p["MinimumAmplitude"], CultureInfo.InvariantCulture);
                var noise = (range / 3.0) * 0.02 / (p["SpatialFilterEnabled"] == "1" ? int.Parse(p["SpatialFilterStrength"], CultureInfo.InvariantCulture) : 1) / (1 + int.Parse(p["TemporalFilter"], CultureInfo.InvariantCulture));
                var flyingPixels = p["FlyingPixelFilterEnabled"] == "1";
                var hdr = p["CameraMode"] == "HighDynamicRange" ? 0.5 : 1.0;
                double Amplitude(int x, int y) => Math.Min(32767, 4.0 * hdr * exposure * Albedo((double)x / width, (double)y / height, ball) / Math.Pow(Depth((double)x / width, (double)y / height, ball), 2));
                double Z(int x, int y)
                {
                    var z = Depth((double)x / width, (double)y / height, ball);
                    var edge = flyingPixels && new[] { (1, 0), (0, 1), (-1, 0), (0, -1) }.Any(o => Math.Abs(Depth((double)(x + o.Item1) / width, (double)(y + o.Item2) / height, ball) - z) > 0.1);
                    return z > range || edge || Amplitude(x, y) < minimumAmplitude ? double.NaN : z + noise * (Hash(x, y, frame) - 0.5);
                }

                if (tags.Contains("Amplitude"))
                {
                    container.Add("Amplitude", Image(width, height, 2, Mono16, frame, 0, 32767, 0, (x, y) => (short)Amplitude(x, y)));
                }

                if (tags.Contains("Distance"))
                {
                    container.Add("Distance", Image(width, height, 2, Mono16, frame, 0, range * 1000, 0, (x, y) =>
                    {
                        var z = Z(x, y);
                        double u = (x - width / 2.0) / focal, v = (y - height / 2.0) / focal;
                        return double.IsNaN(z) ? (ushort)0 : (ushort)Math.Round(1000 * z * Math.Sqrt(1 + u * u + v * v));
                    }));
                }

                AddCoordinates(container, width, height, frame, focal, Z, tags.Contains("CalibratedA"), range);
            }

            container.Add("Transformation", new VsxTransformationMessage { QuaternionQ0 = 1 });
            container.Add("CaptureInfo", new VsxCaptureInformationMessage
            {
                TriggerCtr = frame,
                ParameterId = parameterSet,
                JobId = 1,
                FrameCounter = frame,
                Timestamp = time,
                ExposureTime = (uint)exposure,
                Gain = (uint)gain,
                Illumination = (byte)(p.TryGetValue("Illumination", out var illumination) ? Array.IndexOf(new[] { "None", "Onboard", "Projector" }, illumination) : 0),
                TriggerSource = (byte)Array.IndexOf(new[] { "AutoTrigger", "Line1", "Software" }, p["TriggerSource"]),
            });
            return container;
        }

        /// <summary>Depth in metres of the scene point seen at image coordinates (u, v) in [0, 1).</summary>
        private static double Depth(double u, double v, double ball)
        {
            var (dx, dy) = (u - ball, (v - 0.46) * 0.75);
            var r = Math.Sqrt(dx * dx + dy * dy);
            if (r < 0.11)
            {
                return 1.0 - 0.1 * Math.Sqrt(1 - r * r / 0.0121);
            }

            return u >= 0.28 && u < 0.53 && v >= 0.33 && v < 0.79 ? 1.2 : 2.5 + 1.0 * (1 - v);
        }

        private static double Albedo(double u, double v, double ball)
        {
            var (dx, dy) = (u - ball, (v - 0.46) * 0.75);
            if (dx * dx + dy * dy < 0.0121)
            {
                return 0.9;
            }

            if (u >= 0.28 && u < 0.53 && v >= 0.33 && v < 0.79)
            {
                return ((int)(v * 40) % 2 == 0) ? 0.6 : 0.5;
            }

            return (((int)(u * 20) + (int)(v * 15)) % 2 == 0) ? 0.8 : 0.45;
        }

        /// <summary>Repeatable noise in [0, 1) for a pixel and a frame.</summary>
        private static double Hash(int x, int y, ulong frame)
        {
            var h = (uint)(x * 73856093) ^ (uint)(y * 19349663) ^ (uint)(frame * 83492791UL);
            h ^= h >> 13;
            h *= 0x5bd1e995;
            h ^= h >> 15;
            return (h & 0xFFFF) / 65536.0;
        }

        /// <summary>Calibrated coordinates in millimetres (int16, 0 = invalid) from a depth per pixel (NaN = invalid).</summary>
        private static void AddCoordinates(VsxDynamicContainer container, int width, int height, ulong frame, double focal, Func<int, int, double> depth, bool all = true, double range = 4)
        {
            var z = new double[width * height];
            for (var i = 0; i < z.Length; i++)
            {
                z[i] = depth(i % width, i / width);
            }

            short Coordinate(int x, int y, int axis)
            {
                var value = z[y * width + x];
                return double.IsNaN(value) ? (short)0 : (short)Math.Round(1000 * value * (axis == 0 ? (x - width / 2.0) / focal : axis == 1 ? (y - height / 2.0) / focal : 1));
            }

            if (all)
            {
                container.Add("CalibratedA", Image(width, height, 2, Coord3D_A16, frame, -range * 1000, range * 1000, 0, (x, y) => Coordinate(x, y, 0)));
                container.Add("CalibratedB", Image(width, height, 2, Coord3D_B16, frame, -range * 1000, range * 1000, 0, (x, y) => Coordinate(x, y, 1)));
            }

            container.Add("CalibratedC", Image(width, height, 2, Coord3D_C16, frame, 0, range * 1000, 0, (x, y) => Coordinate(x, y, 2)));
        }

        private static VsxImageData2Message Image<T>(int width, int height, int bytesPerPixel, int format, ulong frame, double axisMin, double axisMax, double invalid, Func<int, int, T> pixel)
        {
            var data = new byte[width * height * bytesPerPixel];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var value = Convert.ToInt32(pixel(x, y));
                    data[(y * width + x) * bytesPerPixel] = (byte)value;
                    if (bytesPerPixel == 2)
                    {
                        data[(y * width + x) * 2 + 1] = (byte)(value >> 8);
                    }
                }
            }

            return new VsxImageData2Message { Format = format, Width = width, Height = height, LinePitch = width * bytesPerPixel, FrameCounter = frame, AxisMin = axisMin, AxisMax = axisMax, InvalidDataValue = invalid, ImageData = data };
        }
    }
}
