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
        private ViewerControlModel Viewer => Host.Container.Resolve<IViewerControlService>().ViewerControlModel;
        private CameraModel Camera => Host.Container.Resolve<ICameraService>().CameraModel;

        /// <summary>Connects the N-th sensor of the overview (1 stereo, 2 ToF) and opens its viewer ("Outgoing Data").</summary>
        private void OpenViewer(int sensor)
        {
            Do($"tap SELECT@{sensor}");
            Run("tap Outgoing Data");
            WaitFor(() => PageName == "ViewerTaskPage");
            WaitFor(() => Viewer.MaxContainerIndex > 0);
        }

        /// <summary>
        /// Runs a command as typed while images stream: the view redraws each frame, so the UI is never idle; this
        /// waits until the main thread has run what the command posted.
        /// </summary>
        private string Run(string line)
        {
            Host.Execute(line);
            Host.RunOnMainThread(() => { });
            return Host.Render();
        }

        private static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < end) Thread.Sleep(20);
            Assert.True(condition());
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            element.LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>Paints the page's 2D view off-screen (as the platform does on invalidation) and returns what it drew.</summary>
        private SKBitmap Paint()
        {
            SKBitmap drawn = null;
            Host.RunOnMainThread(() =>
            {
                var canvas = Descendants(Host.CurrentPage).OfType<SKCanvasView>().First(view => view.IsVisible);
                void Copy(object sender, SKPaintSurfaceEventArgs args)
                {
                    using var image = args.Surface.Snapshot();
                    drawn = SKBitmap.FromImage(image);
                }
                canvas.PaintSurface += Copy;
                canvas.InvalidateSurface();
                canvas.PaintSurface -= Copy;
            });
            Assert.NotNull(drawn);
            return drawn;
        }

        /// <summary>The drawn pixel showing image pixel (x, y) of a width x height image fitted into the canvas.</summary>
        private static SKColor At(SKBitmap drawn, int width, int height, int x, int y)
        {
            var scale = Math.Min((float)drawn.Width / width, (float)drawn.Height / height);
            return drawn.GetPixel((int)((drawn.Width - scale * width) / 2 + (x + 0.5f) * scale),
                (int)((drawn.Height - scale * height) / 2 + (y + 0.5f) * scale));
        }

        /// <summary>The grey the 2D view gives a 16-bit value of the shown image in the gray format with the range lower..upper.</summary>
        private static byte Gray(JALTETOR.Model.Models.Camera.Image image, int x, int y, float lower, float upper)
        {
            var value = BitConverter.ToUInt16(image.Data, y * image.LinePitch + 2 * x);
            float min = lower / (float)image.CoordinateScale, max = upper / (float)image.CoordinateScale;
            return value <= min ? (byte)0 : value >= max ? (byte)255 : (byte)(255.0f * (value - min) / (max - min));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void LiveImagesAreDrawnFromTheSensorsContainers(int sensor)
        {
            OpenViewer(sensor);
            var counter = Viewer.CurrentFrameCounter;
            WaitFor(() => Viewer.CurrentFrameCounter > counter);
            Run(sensor == 1 ? "tap Left" : "tap Amplitude");
            Run("tap Gray");
            Run("tap Pause");

            var index = Viewer.CurrentContainerIndex;
            var drawn = Paint();
            if (sensor == 1)
            {
                var left = Camera.GetImage(DataTagNames.LeftRectified, index);
                foreach (var (x, y) in new[] { (40, 40), (160, 120), (300, 200) })
                {
                    var pixel = At(drawn, left.Width, left.Height, x, y);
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
            Run("tap Pause");
            Assert.Equal(GrabberMode.Pause, Viewer.CurrentGrabberMode);
            var last = Viewer.MaxContainerIndex;
            Thread.Sleep(300);
            Assert.Equal(last, Viewer.MaxContainerIndex);

            Run("tap icon SkipBack");
            Assert.Equal(last - 1, Viewer.CurrentContainerIndex);
            Assert.Contains($"Framecounter: {Camera.GetCaptureInformation(last - 1).FrameCounter}", Host.Render());
            Run("tap icon SkipForward");
            Assert.Equal(last, Viewer.CurrentContainerIndex);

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
            Run("tap Pause");
            var folder = Path.Combine(Path.GetTempPath(), $"jaltetor-export-{Guid.NewGuid():N}");
            Directory.CreateDirectory(folder);
            try
            {
                Run("tap Export Image");
                Assert.Contains("SAVE FILE", Output.ToString());
                Run(folder);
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
    }
}
