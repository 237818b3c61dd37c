using Xamarin.Forms;

namespace JALTETOR.Controls.Effects
{
    /// <summary>
    /// Resolved by id "ObsaTra.HandCursorEffect"; a platform without a matching export ignores it.
    /// </summary>
    public class HandCursorEffect : RoutingEffect
    {
        public HandCursorEffect() : base("ObsaTra.HandCursorEffect")
        {
        }
    }
}
