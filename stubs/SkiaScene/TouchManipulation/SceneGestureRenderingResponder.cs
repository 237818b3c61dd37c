// Stand-in for SkiaScene.TouchManipulation's SceneGestureRenderingResponder, ISceneGestureResponder and
// TouchManipulationMode (package SkiaScene.TouchManipulation, not served here): applies recognized gestures
// to an ISKScene and asks for a redraw, at most MaxFramesPerSecond times a second.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;

namespace SkiaScene.TouchManipulation
{
    /// <summary>
    /// This stub's enum has only IsotropicScale, while the SkiaScene enum also has other modes,
    /// such as PanOnly and ScaleRotate.
    /// </summary>
    public enum TouchManipulationMode
    {
        IsotropicScale,
    }

    public interface ISceneGestureResponder
    {
        void StartResponding();
    }

    public class SceneGestureRenderingResponder : ISceneGestureResponder
    {
        private readonly Action _invalidateViewAction;
        private readonly ISKScene _scene;
        private readonly ITouchGestureRecognizer _touchGestureRecognizer;
        private readonly Stopwatch _sinceLastFrame = Stopwatch.StartNew();
        private int _framePending;

        public SceneGestureRenderingResponder(Action invalidateViewAction, ISKScene scene, ITouchGestureRecognizer touchGestureRecognizer)
        {
            _invalidateViewAction = invalidateViewAction;
            _scene = scene;
            _touchGestureRecognizer = touchGestureRecognizer;
        }

        /// <summary>
        /// Here the mode is stored but never read, so every pinch scales evenly and nothing
        /// rotates; SkiaScene picks scaling and rotation by this mode.
        /// </summary>
        public TouchManipulationMode TouchManipulationMode { get; set; } = TouchManipulationMode.IsotropicScale;
        public int MaxFramesPerSecond { get; set; } = 30;

        public void StartResponding()
        {
            _touchGestureRecognizer.OnPan += OnPan;
            _touchGestureRecognizer.OnPinch += OnPinch;
        }

        private void OnPan(object sender, PanEventArgs e)
        {
            _scene.MoveByVector(e.NewPoint - e.PreviousPoint);
            Invalidate();
        }

        private void OnPinch(object sender, PinchEventArgs e)
        {
            var previous = e.PreviousPoint - e.PivotPoint;
            var current = e.NewPoint - e.PivotPoint;
            if (previous.Length > 0)
                _scene.ZoomByScaleFactor(_scene.GetCanvasPointFromViewPoint(e.PivotPoint), current.Length / previous.Length);
            Invalidate();
        }

        /// <summary>Redraws now, or once when the frame interval has passed if a frame was drawn too recently.</summary>
        private void Invalidate()
        {
            var interval = MaxFramesPerSecond > 0 ? 1000.0 / MaxFramesPerSecond : 0;
            var wait = interval - _sinceLastFrame.Elapsed.TotalMilliseconds;
            if (wait <= 0)
            {
                _sinceLastFrame.Restart();
                _invalidateViewAction();
                return;
            }

            if (Interlocked.Exchange(ref _framePending, 1) == 1) return;
            var context = SynchronizationContext.Current;
            Task.Delay(TimeSpan.FromMilliseconds(wait)).ContinueWith(_ =>
            {
                Interlocked.Exchange(ref _framePending, 0);
                _sinceLastFrame.Restart();
                if (context != null) context.Post(__ => _invalidateViewAction(), null);
                else _invalidateViewAction();
            });
        }
    }
}
