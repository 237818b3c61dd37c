// Stand-in for the renderers of the Xamarin.Forms.Platform.WPF package (not served here):
// ElementChangedEventArgs, ViewRenderer and FrameRenderer. Compile-only stand-ins, not run.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xamarin.Forms.Platform.WPF
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class ViewRenderer<TElement, TNativeElement> : ContentControl
        where TElement : View where TNativeElement : FrameworkElement
    {
        public TElement Element { get; }
        public TNativeElement Control { get; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        /// <summary>
        /// Ignores the control here, so Control stays null; Xamarin.Forms WPF stores it as Control.
        /// </summary>
        protected void SetNativeControl(TNativeElement control)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class FrameRenderer : ViewRenderer<Frame, Border>
    {
    }
}
