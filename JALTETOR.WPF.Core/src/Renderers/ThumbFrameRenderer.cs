/*
 * Turns mouse input on a WPF frame into drag calls on the frame's MouseDragGestureRecognizer
 * instances. The handlers are attached only when a frame first gets an element that has such a
 * recognizer. Mouse down captures the mouse and reports a drag start. Moves report continues only
 * while the capture is held, and mouse up reports completion before releasing the capture. Every
 * position is measured against the control's parent.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;
using JALTETOR.Utils.Xamarin.Gestures;
using Frame = Xamarin.Forms.Frame;

namespace JALTETOR.WPF.Core.Renderers
{
    public class ThumbFrameRenderer : Xamarin.Forms.Platform.WPF.FrameRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.WPF.ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if(e.OldElement is null)
            {
                if(!e.NewElement.GestureRecognizers.Any())
                    return;
                // The exact type must match, so a subclass of MouseDragGestureRecognizer does not
                // switch these handlers on.
                if (e.NewElement.GestureRecognizers.Any(x=> x.GetType()==typeof(MouseDragGestureRecognizer)))
                {
                    Control.MouseDown += Control_MouseDown;
                    Control.MouseMove += Control_MouseMove;
                    Control.MouseUp += Control_MouseUp;
                }
            }
        }

        void Control_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move and up events coming to this control after the pointer leaves it,
            // and Control_MouseMove checks for it.
            Control.CaptureMouse();

            foreach(var recognizer in Element.GestureRecognizers.Where(x => x.GetType() == typeof(MouseDragGestureRecognizer)))
            {
                if(recognizer is MouseDragGestureRecognizer mouseDragRecognizer)
                {
                    // The point is taken relative to the parent, not the frame itself, so values
                    // stay in one space even if the frame moves during the drag.
                    var position = e.GetPosition((IInputElement)Control.Parent);
                    mouseDragRecognizer.MouseDragStarted(Element, 0, position.X, position.Y);
                }
            }
        }


        /// <summary>
        /// Fires on every move, pressed or not; only moves while the mouse is captured, from mouse
        /// down to mouse up, reach the recognizers as continue calls.
        /// </summary>
        void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (!Control.IsMouseCaptured)
                return;

            foreach(var recognizer in Element.GestureRecognizers.Where(x => x.GetType() == typeof(MouseDragGestureRecognizer)))
            {
                if(recognizer is MouseDragGestureRecognizer mouseDragRecognizer)
                {
                    var position = e.GetPosition((IInputElement)Control.Parent);
                    mouseDragRecognizer.MouseDragContinue(Element, 0, position.X, position.Y);
                }
            }
        }


        void Control_MouseUp(object sender, MouseButtonEventArgs e)
        {
            foreach(var recognizer in Element.GestureRecognizers.Where(x => x.GetType() == typeof(MouseDragGestureRecognizer)))
            {
                if(recognizer is MouseDragGestureRecognizer mouseDragRecognizer)
                {
                    var position = e.GetPosition((IInputElement)Control.Parent);
                    mouseDragRecognizer.MouseDragComplete(Element, 0, position.X, position.Y);
                }
            }

            // Released only after the complete calls, so later moves fail the capture check and
            // are dropped until the next mouse down.
            Control.ReleaseMouseCapture();
        }
    }
}
