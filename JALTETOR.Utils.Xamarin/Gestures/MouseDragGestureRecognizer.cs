/*
 * Turns the three stages of a mouse drag into one MouseDragUpdated event. Its args carry the stage
 * as Started, Running or Completed, plus an id and the position, so a handler can branch on
 * StatusType alone.
 */
using System;
using Xamarin.Forms;

namespace JALTETOR.Utils.Xamarin.Gestures
{
    public class MouseDragEventArgs : EventArgs
    {
        public MouseDragEventArgs(GestureStatus statusType, int gestureId, double x, double y)
        {
            StatusType = statusType;
            GestureId = gestureId;
            X = x;
            Y = y;
        }

        public GestureStatus StatusType { get; }
        public int GestureId { get; }

        /// <summary>Position relative to the parent of the dragged element.</summary>
        public double X { get; }
        public double Y { get; }
    }

    /// <summary>
    /// Mouse drags on an element, fed by the platform renderer (mouse down, move, up).
    /// </summary>
    public class MouseDragGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<MouseDragEventArgs> MouseDragUpdated;

        /// <summary>
        /// Each of the three methods only raises MouseDragUpdated with sender as the source; with
        /// no subscriber nothing happens.
        /// </summary>
        public void MouseDragStarted(Element sender, int id, double x, double y) =>
            MouseDragUpdated?.Invoke(sender, new MouseDragEventArgs(GestureStatus.Started, id, x, y));

        public void MouseDragContinue(Element sender, int id, double x, double y) =>
            MouseDragUpdated?.Invoke(sender, new MouseDragEventArgs(GestureStatus.Running, id, x, y));

        public void MouseDragComplete(Element sender, int id, double x, double y) =>
            MouseDragUpdated?.Invoke(sender, new MouseDragEventArgs(GestureStatus.Completed, id, x, y));
    }
}
