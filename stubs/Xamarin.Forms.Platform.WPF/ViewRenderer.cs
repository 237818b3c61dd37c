// Stand-in for the renderers of the Xamarin.Forms.Platform.WPF package (not served here):
// ElementChangedEventArgs, ViewRenderer and FrameRenderer. Compile-only stand-ins, not run.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xamarin.Forms.Platform.WPF
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class ViewRenderer<TElement, TNativeElement> : ContentControl, IDisposable
        where TElement : View where TNativeElement : FrameworkElement
    {
        public TElement Element { get; private set; }
        public TNativeElement Control { get; private set; }

        /// <summary>Called by the platform when the renderer gets (or loses) its Forms element.</summary>
        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected void SetNativeControl(TNativeElement control)
        {
            Control = control;
            Content = control;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) Content = null;
        }
    }

    public class FrameRenderer : ViewRenderer<Frame, Border>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null) SetNativeControl(new Border());
        }
    }
}
