// Stand-in for TouchTracking's WPF platform effect (TouchTracking.Forms on the WPF head): the mouse pointer. It moves
// to the element the user taps, so the touch effects of the elements under it report Entered, those it left
// Exited, and the click Released. Over a 2D view it also reports where it rests, as SkiaSharp's WPF view does.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;

namespace HeadlessHost
{
    public class Pointer
    {
        private List<(Element Element, TouchEffect Effect)> _under = new List<(Element, TouchEffect)>();

        /// <summary>Moves onto element and clicks it (Entered for what it enters, Exited for what it left, then Released).</summary>
        public void Click(Element element)
        {
            foreach (var (clicked, effect) in MoveTo(element))
                effect.OnTouchAction(clicked, new TouchActionEventArgs(TouchActionType.Released));
        }

        /// <summary>Moves onto element without clicking (Entered for what it enters, Exited for what it left).</summary>
        public List<(Element Element, TouchEffect Effect)> MoveTo(Element element)
        {
            var path = new List<(Element Element, TouchEffect Effect)>();
            for (var current = element; current != null; current = current.Parent)
                path.AddRange(current.Effects.OfType<TouchEffect>().Select(effect => (current, effect)));
            var page = Page(element);

            foreach (var (left, effect) in _under.Where(under => !path.Contains(under) && Page(under.Element) == page))
                effect.OnTouchAction(left, new TouchActionEventArgs(TouchActionType.Exited));
            foreach (var (entered, effect) in Enumerable.Reverse(path).Where(on => !_under.Contains(on)))
                effect.OnTouchAction(entered, new TouchActionEventArgs(TouchActionType.Entered));
            _under = path;
            return path;
        }

        /// <summary>Moves onto location (in pixels) of a 2D view: the view gets a touch Moved there, not in contact.</summary>
        public void MoveTo(SKCanvasView canvas, SKPoint location)
        {
            MoveTo(canvas);
            ((ISKCanvasViewController)canvas).OnTouch(new SKTouchEventArgs(1, SKTouchAction.Moved, location, false));
        }

        private static Page Page(Element element)
        {
            while (element != null && !(element is Page)) element = element.Parent;
            return (Page)element;
        }
    }
}
