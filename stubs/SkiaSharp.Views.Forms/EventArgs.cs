// Stand-in for the event arguments of SkiaSharp.Views.Forms (package not served here).
using System;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Cancelled,
        Exited,
        WheelChanged,
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact, int wheelDelta = 0)
        {
            Id = id;
            ActionType = type;
            Location = location;
            InContact = inContact;
            WheelDelta = wheelDelta;
        }

        public long Id { get; }
        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool InContact { get; }
        public int WheelDelta { get; }
        /// <summary>Set by a handler that wants the rest of this touch (moves, release) reported too.</summary>
        public bool Handled { get; set; }
    }
}
