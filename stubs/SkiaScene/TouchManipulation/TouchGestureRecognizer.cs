// Stand-in for SkiaScene.TouchManipulation's ITouchGestureRecognizer / TouchGestureRecognizer
// (package SkiaScene.TouchManipulation, not served here): turns touch events into pan and pinch gestures.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace SkiaScene.TouchManipulation
{
    public class PanEventArgs : EventArgs
    {
        public PanEventArgs(SKPoint previousPoint, SKPoint newPoint)
        {
            PreviousPoint = previousPoint;
            NewPoint = newPoint;
        }

        public SKPoint PreviousPoint { get; }
        public SKPoint NewPoint { get; }
    }

    public class PinchEventArgs : PanEventArgs
    {
        public PinchEventArgs(SKPoint previousPoint, SKPoint newPoint, SKPoint pivotPoint) : base(previousPoint, newPoint)
        {
            PivotPoint = pivotPoint;
        }

        /// <summary>The other touch point, which stays put while this one moves.</summary>
        public SKPoint PivotPoint { get; }
    }

    public interface ITouchGestureRecognizer
    {
        event EventHandler<PanEventArgs> OnPan;
        event EventHandler<PinchEventArgs> OnPinch;
        void ProcessTouchEvent(long id, SKTouchAction type, SKPoint location);
    }

    public class TouchGestureRecognizer : ITouchGestureRecognizer
    {
        private readonly Dictionary<long, SKPoint> _touches = new Dictionary<long, SKPoint>();

        public event EventHandler<PanEventArgs> OnPan;
        public event EventHandler<PinchEventArgs> OnPinch;

        public void ProcessTouchEvent(long id, SKTouchAction type, SKPoint location)
        {
            switch (type)
            {
                case SKTouchAction.Pressed:
                    _touches[id] = location;
                    break;
                case SKTouchAction.Moved:
                    if (!_touches.TryGetValue(id, out var previous)) return; // moving without contact
                    _touches[id] = location;
                    var others = _touches.Where(t => t.Key != id).Select(t => t.Value).ToList();
                    if (others.Count == 0)
                        OnPan?.Invoke(this, new PanEventArgs(previous, location));
                    else
                        OnPinch?.Invoke(this, new PinchEventArgs(previous, location, others[0]));
                    break;
                case SKTouchAction.Released:
                case SKTouchAction.Cancelled:
                case SKTouchAction.Exited:
                    _touches.Remove(id);
                    break;
            }
        }
    }
}
