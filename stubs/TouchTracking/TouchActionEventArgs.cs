// Stand-in for TouchTracking's TouchActionType, TouchActionEventArgs and TouchActionEventHandler (TouchTracking.Forms package, not served here).
using System;

namespace TouchTracking
{
    public enum TouchActionType
    {
        Entered,
        Released,
        Exited,
        Cancelled
    }

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(TouchActionType type)
        {
            Type = type;
        }

        public TouchActionType Type { get; }
    }

    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
