// Stand-in for TouchTracking.Forms.TouchEffect (TouchTracking.Forms package, not served here).
using Xamarin.Forms;

namespace TouchTracking.Forms
{
    /// <summary>
    /// Reports pointer actions on the element it is attached to; the platform (or host) side
    /// calls OnTouchAction.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("TouchTracking.TouchEffect")
        {
        }

        /// <summary>Keeps reporting to this element while the pointer is outside it.</summary>
        public bool Capture { set; get; }

        public event TouchActionEventHandler TouchAction;

        public void OnTouchAction(Element element, TouchActionEventArgs args) => TouchAction?.Invoke(element, args);
    }
}
