/*
 * Shows either a bitmap or word-wrapped information text, both taken from the canvas's
 * PaintImageBuffer, and lets the user zoom and pan the bitmap through a SkiaScene scene by pinch,
 * drag and mouse wheel. Each paint waits on the buffer, fits the bitmap centred in the view and
 * stores the destination rectangle, fit scale and scene zoom in static fields that the nested
 * BitmapSceneRenderer reads when the scene renders. Touches are mapped from view coordinates
 * through the scene transform into image pixel coordinates and reported to the bound
 * ImageDataViewModel. The pixel mapping is also re-run after each paint for the last touch, so the
 * reported pixel follows zoom changes.
 */
using System;
using JALTETOR.Utils;
using JALTETOR.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SkiaScene;
using SkiaScene.TouchManipulation;
using JALTETOR.Model.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Skia
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class SkiaView : ContentView, IDisposable
    {
        /// <summary>
        /// These four fields are static so the nested BitmapSceneRenderer can read them without an
        /// instance reference, so every SkiaView instance shares one set.
        /// </summary>
        private static SKRect SkiaRectangle;
        /// <summary>
        /// Set from the buffer on every paint and cleared while information text is shown, which
        /// also stops touches from being mapped to pixels.
        /// </summary>
        private static SKBitmap _generalSkBitmap;
        /// <summary>
        /// Scene scale captured at each paint; the renderer uses it for the pixel grid and the
        /// touch handler uses it to decide whether to recentre.
        /// </summary>
        private static float _currentZoomFactor = 1;
        private ISKScene _scene;
        private ITouchGestureRecognizer _touchGestureRecognizer;
        private PointModel.s2DPoint _imgPoint;
        /// <summary>
        /// View units per image pixel for the fitted bitmap; it is also the grid step in the
        /// renderer.
        /// </summary>
        private static float _scale = 1;
        /// <summary>
        /// Kept so a paint can recompute the cursor pixel after zoom or pan has changed the
        /// mapping.
        /// </summary>
        private SKTouchEventArgs _lastTouchEvent;
        private ImageDataViewModel _viewModel;

        /// <summary>
        /// Sets the scene's scale range to 1 through 200 and wires a gesture responder that
        /// invalidates the surface on pinch and drag, at most 30 frames per second, keeping the
        /// aspect ratio.
        /// </summary>
        public SkiaView()
        {
            InitializeComponent();
            SkiaCanvasView.InvalidateSurface();
            SkiaCanvasView.Touch += SkiaCanvasView_Touch;
            SkiaCanvasView.IgnorePixelScaling = true;
       
            _scene = new SKScene(new BitmapSceneRenderer()) { MaxScale = 200, MinScale = 1f};
            // Runs only here, so the centre comes from whatever Width and Height hold before
            // layout.
            SetSceneCenter();

            // Gesture recognizer for touch manipulations.
            _touchGestureRecognizer = new TouchGestureRecognizer();
            var touchManipulationRenderer = new SceneGestureRenderingResponder(() => SkiaCanvasView.InvalidateSurface(), _scene, _touchGestureRecognizer)
            {
                TouchManipulationMode = TouchManipulationMode.IsotropicScale,
                MaxFramesPerSecond = 30,
            };
            ISceneGestureResponder sceneGestureResponder = touchManipulationRenderer;
            sceneGestureResponder.StartResponding();
        }

        /// <summary>
        /// Draws the information text if there is any; otherwise draws the bitmap through the
        /// scene.
        /// </summary>
        private void SKCanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            try
            {
                // Wait comes before reading Current, and the Release in finally pairs with it even
                // if drawing throws.
                SkiaCanvasView.PaintImageBuffer?.Wait();
                _generalSkBitmap = SkiaCanvasView.PaintImageBuffer?.Current;

                var info = args.Info;
                var surface = args.Surface;
                var canvas = surface.Canvas;
                canvas.Clear();

                if (!string.IsNullOrEmpty(SkiaCanvasView.PaintImageBuffer?.InformationText))
                {
                    using (var paint = new SKPaint())
                    {
                        paint.TextSize = 24.0f;
                        paint.IsAntialias = true;
                        paint.Color = new SKColor(0xFF, 0xFF, 0xFF);

                        // Words are measured with a trailing space, and a line is closed when the
                        // next word would pass maxWidth; with maxWidth 300, a line at 280 and a
                        // 40-wide word, the line is stored and the word starts the next one. A
                        // word wider than maxWidth gets a line of its own and is not split.
                        var maxWidth = info.Width - 30;
                        var lines = new System.Collections.Generic.List<string>();

                        var line = "";
                        float lineLength = 0;
                        foreach (var word in SkiaCanvasView.PaintImageBuffer.InformationText.Split(' '))
                        {
                            var currWord = word + " ";
                            var wordWidth = paint.MeasureText(currWord);

                            if (lineLength + wordWidth > maxWidth)
                            {
                                lines.Add(line);
                                line = currWord ?? "";
                                lineLength = wordWidth;
                                continue;
                            }
                            else
                            {
                                line += currWord;
                                lineLength += wordWidth;
                            }
                        }
                        lines.Add(line);

                        var x = 30;
                        // Text starts at the vertical middle and each further line moves down by
                        // FontSpacing truncated to an int.
                        var y = info.Height / 2.0F;
                        foreach (var l in lines)
                        {
                            canvas.DrawText(l, x, y, paint);
                            y += (int)paint.FontSpacing;
                        }
                    }

                    _generalSkBitmap = null;
                }
                else if (_generalSkBitmap != null)
                {
                    // Fit scale is the smaller axis ratio. A 400x400 bitmap in an 800x600 view
                    // gives min(2, 1.5) = 1.5, a 600x600 image, x = 100 and y = 0.
                    _scale = Math.Min((float)info.Width / _generalSkBitmap.Width,
                        (float)info.Height / _generalSkBitmap.Height);
                    var x = (info.Width - _scale * _generalSkBitmap.Width) / 2;
                    var y = (info.Height - _scale * _generalSkBitmap.Height) / 2;
                    var destination = new SKRect(x, y, x + _scale * _generalSkBitmap.Width, y + _scale * _generalSkBitmap.Height);
                    SkiaRectangle = destination;
                    _currentZoomFactor = _scene.GetScale();
                    // Render runs the nested renderer, which reads SkiaRectangle and
                    // _currentZoomFactor set just above.
                    _scene.Render(canvas);
                
                    if (_lastTouchEvent != null)
                        CalculateCurrentPoint(_lastTouchEvent.Location);
                }
            }
            finally
            {
                SkiaCanvasView.PaintImageBuffer?.Release();
            }
        }

        private void SetSceneCenter()
        {
            if (_scene == null) return;

            var center = new SKPoint((float)SkiaCanvasView.Width / 2, (float)SkiaCanvasView.Height / 2);
            _scene.ScreenCenter = center;
        }

        private void SkiaCanvasView_Touch(object sender, SKTouchEventArgs e)
        {
            _lastTouchEvent = e;
            // The scene reverses zoom and pan; subtracting the rectangle origin and dividing by
            // _scale then gives image pixels. Point (250,150) with left 100, top 0 and scale 1.5
            // gives pixel (100,100).
            var point = _scene.GetCanvasPointFromViewPoint(e.Location);
            if (_viewModel != null && _generalSkBitmap != null && SkiaRectangle.Contains(point.X, point.Y))
            {
                _imgPoint.X = (int)Math.Truncate((point.X - SkiaRectangle.Left) / _scale);
                _imgPoint.Y = (int)Math.Truncate((point.Y - SkiaRectangle.Top) / _scale);
                _viewModel.SetCurrent2DCursorPoint(_imgPoint);
            }

            if (e.WheelDelta != 0)
            {
                var deltawheel = e.WheelDelta;
                // One wheel step zooms by 1.1 in or by 1/1.1 out around the pointer.
                var scaleFactor = deltawheel > 0 ? 1.1f : 100f / 110f;
                var actualScale = _scene.GetScale();

                // Zooming out by a further division by 1.1 from here would fall below MinScale 1, so
                // the zoom is set to 1 instead.
                if (deltawheel < 0 && actualScale > 1f && actualScale < 1.1f)
                    _scene.Zoom(point, 1);
                else
                    _scene.ZoomByScaleFactor(point, scaleFactor);
            }

            // When the zoomed image fits inside the view, the scene is moved back at every touch, so
            // panning only works on an image larger than the view; the gesture recognizer still
            // gets the touches, so a pinch can zoom in from there.
            if (SkiaRectangle.Width * _currentZoomFactor <= SkiaCanvasView.Width &&
                SkiaRectangle.Height * _currentZoomFactor <= SkiaCanvasView.Height)
            {
                _scene.MoveToPoint(new SKPoint(0, 0));
            }
            // Wheel events are handled above only and never reach the gesture recognizer.
            if (e.ActionType != SKTouchAction.WheelChanged)
            {
                try
                {
                    // Rescales the location from view units to CanvasSize units for the
                    // recognizer; any exception it throws is discarded.
                    var canvasPosition =
                         new SKPoint(
                            (float)(SkiaCanvasView.CanvasSize.Width * e.Location.X /
                                    SkiaCanvasView.Width),
                            (float)(SkiaCanvasView.CanvasSize.Height * e.Location.Y /
                                    SkiaCanvasView.Height));

                    _touchGestureRecognizer.ProcessTouchEvent(e.Id, e.ActionType, canvasPosition);
                }
                catch
                {
                }
            }

            SkiaCanvasView.InvalidateSurface();
            // Keeps the moves and the release of a pressed touch coming.
            e.Handled = true;
        }

        /// <summary>
        /// Same pixel mapping as the touch handler, called from paint so the reported pixel stays
        /// correct after the view changes.
        /// </summary>
        private void CalculateCurrentPoint(SKPoint location)
        {
            var point = _scene.GetCanvasPointFromViewPoint(location);
            if (_viewModel != null && _generalSkBitmap != null && SkiaRectangle.Contains(point.X, point.Y))
            {
                _imgPoint.X = (int)Math.Truncate((point.X - SkiaRectangle.Left) / _scale);
                _imgPoint.Y = (int)Math.Truncate((point.Y - SkiaRectangle.Top) / _scale);
                _viewModel.SetCurrent2DCursorPoint(_imgPoint);
            }
        }

        /// <summary>
        /// If the new binding context is not an ImageDataViewModel, _viewModel becomes null and
        /// cursor points stop being reported.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _viewModel = BindingContext as ImageDataViewModel;
        }

        /// <summary>
        /// Ignores its angle, centre and scale parameters and draws from the static fields of
        /// SkiaView, so it needs a paint to have set them first.
        /// </summary>
        internal class BitmapSceneRenderer : ISKSceneRenderer
        {
            private SKPaint _paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.HotPink.ToSKColor(),
                StrokeWidth = 0.01f
            };

            public void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
            {
                try
                {
                    canvas.DrawBitmap(_generalSkBitmap, SkiaRectangle);
                    var zoomFactor = _currentZoomFactor;

                    // From zoom 20 up, a line is drawn every _scale units across the rectangle,
                    // one per image pixel. The stroke is 1 / zoomFactor, for example 0.025 at zoom
                    // 40, so the lines stay about one unit wide once the zoom has scaled them.
                    if (zoomFactor >= 20)
                    {
                        _paint.StrokeWidth = 1 / zoomFactor;
                        for (var x = SkiaRectangle.Left; x <= SkiaRectangle.Right; x += _scale)
                            canvas.DrawLine(x, SkiaRectangle.Top, x, SkiaRectangle.Bottom, _paint);

                        for (var y = SkiaRectangle.Top; y <= SkiaRectangle.Bottom; y += _scale)
                            canvas.DrawLine(SkiaRectangle.Left, y, SkiaRectangle.Right, y, _paint);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Disposes only the canvas view; the scene, recognizer and touch handler are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            SkiaCanvasView?.Dispose();
        }
    }
}
