/*
 * Tests the viewer and the device information preview on both simulated sensors, comparing drawn
 * pixels with the images the camera service holds. While images stream the UI never becomes idle,
 * so most steps use Run, which only waits for the main thread to run what a command posted.
 * WaitFor polls a condition for up to ten seconds. Do, which waits for idle, is used mainly before
 * streaming starts and for the Pause tap that stops it. Paint saves the 2D view to a PNG, At maps
 * an image pixel to its drawn position and Gray computes its expected grey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Autofac;
using JALTETOR.Model.Models.Camera;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Models.ViewerControl;
using JALTETOR.Model.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace JALTETOR.Tests.App
{
    /// <summary>The image viewer (viewer task) and the device information preview on both simulated sensors.</summary>
    public class ViewerTests : HostedAppTest
    {
        /// <summary>
        /// Both are resolved on each access, so they always belong to the container of the current
        /// Host.
        /// </summary>
        private ViewerControlModel Viewer => Host.Container.Resolve<IViewerControlService>().ViewerControlModel;
        private CameraModel Camera => Host.Container.Resolve<ICameraService>().CameraModel;

        /// <summary>
        /// Connects the N-th sensor of the overview (1 stereo, 2 ToF), switches to the user who may explore it and opens its viewer
        /// ("Outgoing Data").
        /// </summary>
        private void OpenViewer(int sensor)
        {
            SelectSensor(sensor);
            // The header's user button is labelled differently on the two sensors, so the tap
            // depends on which one is connected.
            Do(sensor == 1 ? "tap Username" : "tap FirmwareUpdateUser");
            Do("tap Switch User");
            Do("type Username User");
            Do("tap Submit");
            // Opening the viewer starts streaming, so Run is used here, since Do would wait for an
            // idle UI.
            Run("tap Outgoing Data");
            WaitFor(() => PageName == "ViewerTaskPage");
            // The cache must hold a container beyond index 0 before a test works with it.
            WaitFor(() => Viewer.MaxContainerIndex > 0);
        }

        /// <summary>Selects the N-th sensor of the overview once both are listed (the search may still be running).</summary>
        private void SelectSensor(int sensor)
        {
            // The overview search may still be running; SELECT@2 can only be tapped once the
            // second address is listed.
            WaitFor(() => Host.Render().Contains("127.0.0.2"));
            Do($"tap SELECT@{sensor}");
            WaitFor(() => PageName == "DashboardPage");
        }

        /// <summary>
        /// Runs a command as typed while images stream: the view redraws each frame, so the UI is never idle; this
        /// waits until the main thread has run what the command posted.
        /// </summary>
        private string Run(string line)
        {
            Host.Execute(line);
            // Running an empty action on the main thread returns only after the actions the
            // command posted before it have run.
            Host.RunOnMainThread(() => { });
            return Host.Render();
        }

        private static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < end) Thread.Sleep(20);
            // The condition is checked once more after the loop, so a timeout fails the assertion
            // instead of passing unnoticed.
            Assert.True(condition());
        }

        /// <summary>What the page's 2D view draws now, as the headless start's save command writes it.</summary>
        private SKBitmap Paint()
        {
            // The GUID keeps every call's file apart; the file is deleted once it has been
            // decoded.
            var file = Path.Combine(Path.GetTempPath(), $"jaltetor-view-{Guid.NewGuid():N}.png");
            Run($"save {file}");
            Assert.True(File.Exists(file));
            try { return SKBitmap.Decode(file); }
            finally { File.Delete(file); }
        }

        /// <summary>The drawn pixel showing image pixel (x, y) of a width x height image fitted into the canvas.</summary>
        private static SKColor At(SKBitmap drawn, int width, int height, int x, int y)
        {
            // The image is fitted with one scale and centred. For a 1000x600 canvas and a 320x240
            // image the scale is min(3.125, 2.5) = 2.5, the horizontal margin is (1000 - 800) / 2
            // = 100, and pixel (40, 40) lands at (100 + 40.5 * 2.5, 0 + 101.25), i.e. (201, 101).
            // The +0.5 samples the centre of the pixel's drawn square.
            var scale = Math.Min((float)drawn.Width / width, (float)drawn.Height / height);
            return drawn.GetPixel((int)((drawn.Width - scale * width) / 2 + (x + 0.5f) * scale),
                (int)((drawn.Height - scale * height) / 2 + (y + 0.5f) * scale));
        }

        /// <summary>The grey the 2D view gives a 16-bit value of the shown image in the gray format with the range lower..upper.</summary>
        private static byte Gray(JALTETOR.Model.Models.Camera.Image image, int x, int y, float lower, float upper)
        {
            // Each pixel is two bytes, so x is doubled and the row starts at y times LinePitch.
            var value = BitConverter.ToUInt16(image.Data, y * image.LinePitch + 2 * x);
            // The bounds are divided by CoordinateScale to compare them with raw values. For
            // example, lower 100 and upper 1100 at scale 0.5 give min 200 and max 2200.
            float min = lower / (float)image.CoordinateScale, max = upper / (float)image.CoordinateScale;
            // With min 200 and max 2200, a value of 1200 gives 255 * 1000 / 2000 = 127.5,
            // truncated to 127; values at or outside the bounds clamp to 0 or 255.
            return value <= min ? (byte)0 : value >= max ? (byte)255 : (byte)(255.0f * (value - min) / (max - min));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void LiveImagesAreDrawnFromTheSensorsContainers(int sensor)
        {
            OpenViewer(sensor);
            var counter = Viewer.CurrentFrameCounter;
            // A fresh frame must arrive before the image and colour format are chosen.
            WaitFor(() => Viewer.CurrentFrameCounter > counter);
            Run(sensor == 1 ? "tap Left" : "tap Amplitude");
            Run("tap Gray");
            // Pausing keeps the container index fixed between reading it and painting.
            Do("tap Pause");

            var index = Viewer.CurrentContainerIndex;
            var drawn = Paint();
            if (sensor == 1)
            {
                var left = Camera.GetImage(DataTagNames.LeftRectified, index);
                foreach (var (x, y) in new[] { (40, 40), (160, 120), (300, 200) })
                {
                    var pixel = At(drawn, left.Width, left.Height, x, y);
                    // The rectified left image holds one byte per pixel, so the drawn red must
                    // equal that byte, and red equal to blue confirms a grey.
                    Assert.Equal(left.Data[y * left.LinePitch + x], pixel.Red);
                    Assert.Equal(pixel.Red, pixel.Blue);
                }
            }
            else
            {
                var amplitude = Camera.GetImage(DataTagNames.Amplitude, index);
                foreach (var (x, y) in new[] { (20, 20), (112, 86), (200, 150) })
                    Assert.Equal(Gray(amplitude, x, y, Viewer.LowerValueAmplitude, Viewer.UpperValueAmplitude),
                        At(drawn, amplitude.Width, amplitude.Height, x, y).Red);
            }
            Assert.Contains($"Framecounter: {Camera.GetCaptureInformation(index).FrameCounter}", Host.Render());
        }

        [Fact]
        public void PauseStepAndSeekShowTheCachedContainers()
        {
            OpenViewer(1);
            // Four cached containers (indices 0 to 3) leave room to step back and to seek to index
            // 2.
            WaitFor(() => Viewer.MaxContainerIndex >= 3);
            Do("tap Pause");
            Assert.Equal(GrabberMode.Pause, Viewer.CurrentGrabberMode);
            var last = Viewer.MaxContainerIndex;
            Thread.Sleep(300);
            // While paused no new container may be cached, even after 300 ms.
            Assert.Equal(last, Viewer.MaxContainerIndex);

            Run("tap icon SkipBack");
            Assert.Equal(last - 1, Viewer.CurrentContainerIndex);
            Assert.Contains($"Framecounter: {Camera.GetCaptureInformation(last - 1).FrameCounter}", Host.Render());
            Run("tap icon SkipForward");
            Assert.Equal(last, Viewer.CurrentContainerIndex);

            // The timeline renders as "<N : value (0..max)>"; N is the element number that the
            // type command addresses.
            var timeline = Regex.Match(Host.Render(), @"<(\d+) : \d+ \(0\.\.\d+\)>").Groups[1].Value;
            var page = Run($"type {timeline} 2");
            Assert.Equal(2, Viewer.CurrentContainerIndex);
            Assert.Contains($"Framecounter: {Camera.GetCaptureInformation(2).FrameCounter}", page);

            Run("tap Play");
            Assert.Equal(GrabberMode.Play, Viewer.CurrentGrabberMode);
            var counter = Viewer.CurrentFrameCounter;
            WaitFor(() => Viewer.CurrentFrameCounter > counter);
        }

        [Fact]
        public void ExportWritesTheShownContainerToAFile()
        {
            OpenViewer(2);
            Do("tap Pause");
            var folder = Path.Combine(Path.GetTempPath(), $"jaltetor-export-{Guid.NewGuid():N}");
            Directory.CreateDirectory(folder);
            try
            {
                Run("tap Export Image");
                // Exporting opens a save dialog, logged to Output; Run(folder) answers it with the
                // target folder.
                Assert.Contains("SAVE FILE", Output.ToString());
                Run(folder);
                // The export finishes in the background and reports Done in the page.
                WaitFor(() => Host.Render().Contains("Done"));
                var file = Assert.Single(Directory.GetFiles(folder, "Container*.zip"));
                Assert.True(new FileInfo(file).Length > 0);
                // The exported container is still shown.
                Assert.True(Camera.HasImage(DataTagNames.Amplitude, Viewer.CurrentContainerIndex));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    
        /// <summary>Rests the mouse pointer on image pixel (x, y) of the 2D view, fitted into the view's pixels that the page shows.</summary>
        private void Hover(int width, int height, int x, int y)
        {
            // Uses the same fit as At, but with the canvas size the page renders, since the
            // pointer command takes view coordinates.
            var size = Regex.Match(Host.Render(), @"2D view (\d+)x(\d+)");
            float canvasWidth = int.Parse(size.Groups[1].Value), canvasHeight = int.Parse(size.Groups[2].Value);
            var scale = Math.Min(canvasWidth / width, canvasHeight / height);
            Run($"point {(int)((canvasWidth - scale * width) / 2 + (x + 0.5f) * scale)} {(int)((canvasHeight - scale * height) / 2 + (y + 0.5f) * scale)}");
        }

        [Fact]
        public void CursorInfoShowsTheCoordinatesAndValuesUnderTheCursor()
        {
            OpenViewer(1);
            Do("tap Pause");
            Paint();
            var disparity = Camera.GetImage(DataTagNames.DisparityC, Viewer.CurrentContainerIndex);
            Hover(disparity.Width, disparity.Height, 100, 150);

            var point = Viewer.Current2DCoordinates;
            Assert.Equal((100, 150), (point.ImageCoord.X, point.ImageCoord.Y));
            // x = 100 at two bytes per pixel gives the offset 200 within row 150.
            var raw = BitConverter.ToUInt16(disparity.Data, 150 * disparity.LinePitch + 200);
            // The model's disparity is the raw value scaled by CoordinateScale.
            Assert.Equal(raw * (float)disparity.CoordinateScale, point.Disparity);
            Assert.False(point.WorldCoordZInvalid);
            var page = Run("tap Cursor Info");
            // The cursor info shows x zero-padded to four digits with two decimals, so 100 shows
            // as 0100.00.
            Assert.Contains("x: 0100.00", page);
            Assert.Contains($"z: {point.WorldCoord.Z:000.00}", page);
            Assert.Contains($"Disparity: {point.Disparity:0000.00}", page);

            // Two fingers spread apart on the fitted image zoom in, so the same spot of the view shows another pixel.
            Host.RunOnMainThread(() =>
            {
                var canvas = (ISKCanvasViewController)Descendants(Host.CurrentPage).OfType<SkiaSharp.Views.Forms.SKCanvasView>().First(view => view.IsVisible);
                // Finger 1 rests at x 300 while finger 2 moves from 400 to 500, so the spread
                // grows from 100 to 200; contact is true for every event except the releases.
                foreach (var (id, action, x) in new[] { (1, SKTouchAction.Pressed, 300), (2, SKTouchAction.Pressed, 400), (2, SKTouchAction.Moved, 500), (2, SKTouchAction.Released, 500), (1, SKTouchAction.Released, 300) })
                    canvas.OnTouch(new SKTouchEventArgs(id, action, new SKPoint(x, 300), action != SKTouchAction.Released));
            });
            Hover(disparity.Width, disparity.Height, 100, 150);
            // After the zoom the same view point maps to another image pixel.
            Assert.NotEqual((100, 150), (Viewer.Current2DCoordinates.ImageCoord.X, Viewer.Current2DCoordinates.ImageCoord.Y));
        }

        [Fact]
        public void ColourRangeChangesWhatIsDrawn()
        {
            OpenViewer(2);
            Run("tap Amplitude");
            Run("tap Gray");
            Do("tap Pause");
            var amplitude = Camera.GetImage(DataTagNames.Amplitude, Viewer.CurrentContainerIndex);
            // The raw value of pixel (112, 86) sets the bounds below.
            var value = BitConverter.ToUInt16(amplitude.Data, 86 * amplitude.LinePitch + 2 * 112);
            Assert.NotEqual((byte)0, At(Paint(), amplitude.Width, amplitude.Height, 112, 86).Red);

            var page = Run("tap Color Range");
            var lower = Regex.Match(page, @"<(\d+) EntryLowerValue").Groups[1].Value;
            // A lower bound 10 above the pixel's value puts it below the range, so its grey must
            // become 0.
            Run($"type {lower} {value + 10}");
            WaitFor(() => Viewer.LowerValueAmplitude == value + 10);
            Assert.Equal(0, At(Paint(), amplitude.Width, amplitude.Height, 112, 86).Red);

            // In colour, equal bounds show a pixel on them in the lowest colour (red) and a brighter one in the highest (blue).
            var brighter = Enumerable.Range(0, amplitude.Width * amplitude.Height).First(i => BitConverter.ToUInt16(amplitude.Data, i / amplitude.Width * amplitude.LinePitch + 2 * (i % amplitude.Width)) > value);
            Run("tap Color");
            Run($"type {lower} {value}");
            // The upper bound's entry is the element right after the lower one; both are set to
            // the same value.
            Run($"type {int.Parse(lower) + 1} {value}");
            WaitFor(() => Viewer.UpperValueAmplitude == value);
            // Gives the view time to redraw with the new bounds before painting.
            Thread.Sleep(300);
            var drawn = Paint();
            Assert.Equal(new SKColor(255, 0, 0), At(drawn, amplitude.Width, amplitude.Height, 112, 86));
            Assert.Equal(new SKColor(0, 0, 255), At(drawn, amplitude.Width, amplitude.Height, brighter % amplitude.Width, brighter / amplitude.Width));
        }

        [Fact]
        public void ControlBarSwitchesReachTheViewerModelAndThe3DRelay()
        {
            OpenViewer(1);
            // The 3D view's events are read on the main thread, since the page's elements are
            // searched there.
            var relay = Host.RunOnMainThread(() => Descendants(Host.CurrentPage).OfType<JALTETOR.Controls.v3DView.v3DView>().Single());
            var received = 0;
            // Only payloads carrying calibrated or disparity data are counted as 3D data received.
            relay.ShowPointV3DViewWpf += (data, lower, upper, format) => received += data.CalibratedC != null || data.DisparityData != null ? 1 : 0;
            e3DCameraPosition? position = null;
            relay.SetPositionWpf += target => position = target;

            Run("tap Right");
            Assert.Equal(e2DViewerImageTypes.Right, Viewer.Current2DImageFormat);
            Run("tap Gray");
            Assert.Equal(ColorFormatId.Gray, Viewer.Current2DColorFormat);
            Run("tap Data");
            Assert.Equal(DimensionId.e3D, Viewer.CurrentDimension);
            // Switching the dimension to 3D shows the 3D view, which must then receive data.
            Assert.True(relay.IsVisible);
            WaitFor(() => received > 0);
            Run("tap Front");
            Assert.Equal(e3DCameraPosition.Front, Viewer.Current3DCameraPosition);
            Assert.Equal(e3DCameraPosition.Front, position);
            // Tapped a second time in 3D, Gray sets the 3D colour format, not the 2D one.
            Run("tap Gray");
            Assert.Equal(ColorFormatId.Gray, Viewer.Current3DColorFormat);
        }

        [Fact]
        public void ViewerShownAgainUnderAPageThatClosesKeepsItsFrameAndTime()
        {
            SelectSensor(1);
            Show(eTaskId.SetTrigger);
            // The frame rate's slider moves in the parameter's steps of 1 Hz.
            Run("type 3 12.3");
            // Element 3 is the frame rate slider; 12.3 arrives at the sensor as 12.
            WaitFor(() => SensorValue(Stereo, "AutoTriggerFrameRate")?.ToString() == "12");
            // Without a trigger on input line 1 no frame follows, so the last one stays.
            Run("type 1 Input line 1");
            // Element 1 is the trigger source picker.
            WaitFor(() => SensorValue(Stereo, "TriggerSource")?.ToString() == "Line1");
            Thread.Sleep(500);

            Show(eTaskId.Software);
            Do("tap icon ArrowLeft");
            // Leaving the Software page with Yes returns to the viewer that was under it.
            Do("Yes");
            WaitFor(() => PageName == "ViewerTaskPage");
            var index = Viewer.CurrentContainerIndex;
            // The viewer still shows the time of the container it held before.
            Assert.Contains($"Timestamp: {Camera.GetCaptureInformation(index).Timestamp}\n", Host.Render());
            var left = Camera.GetImage(DataTagNames.LeftRectified, index);
            var pixel = At(Paint(), left.Width, left.Height, 160, 120);
            // Full alpha shows the pixel was drawn, not left empty.
            Assert.Equal((left.Data[120 * left.LinePitch + 160], (byte)255), (pixel.Red, pixel.Alpha));
        }

        [Fact]
        public void SidebarParametersAreWrittenToTheSensor()
        {
            OpenViewer(1);
            var page = Host.Render();
            Assert.Contains("Exposure time [us]", page);
            // Finds the element number of the exposure slider that shows 4000; the next number is
            // its entry.
            var slider = Regex.Match(page, @"<(\d+) Slider: 4000 ").Groups[1].Value;
            Run($"type {slider} 6000");
            WaitFor(() => SensorValue(Stereo, "ExposureTime")?.ToString() == "6000");
            // The slider's entry refuses a value above the parameter's maximum.
            Run($"type {int.Parse(slider) + 1} 50000");
            Thread.Sleep(300);
            Assert.Equal("6000", SensorValue(Stereo, "ExposureTime")?.ToString());

            Run("tap ADVANCED");
            page = Host.Render();
            // After ADVANCED the illumination picker, still on Onboard LED, appears in the render
            // and its element number is taken from there.
            var picker = Regex.Match(page, @"<(\d+) [^>]*Onboard LED").Groups[1].Value;
            Run($"type {picker} Pattern projector");
            WaitFor(() => SensorValue(Stereo, "Illumination")?.ToString() == "Projector");
        }

        [Theory]
        [InlineData(1, DataTagNames.LeftRectified)]
        [InlineData(2, DataTagNames.Amplitude)]
        public void DeviceInformationDrawsThePreviewBesideTheIdentificationTags(int sensor, DataTagNames tag)
        {
            SelectSensor(sensor);
            // The set up task opens the wizard start; "Start with Current" goes on to the device information.
            Show(eTaskId.SetUp);
            Run("tap Start with Current");
            WaitFor(() => PageName == "DeviceInformationPage");
            // The location tag entry shows that the page has been built.
            WaitFor(() => Host.Render().Contains("<3 Location tag"));

            WaitFor(() => Camera.HasImage(tag));
            var image = Camera.GetImage(tag);
            var drawn = Paint();
            // Some pixels of the image are drawn (the view fits the image into the canvas).
            Assert.Contains(new[] { (20, 20), (image.Width / 2, image.Height / 2), (image.Width - 20, image.Height - 20) },
                p => At(drawn, image.Width, image.Height, p.Item1, p.Item2).Alpha == 255);
        }
    }
}
