/*
 * Routes to the platform effect exported as ObsaTra.SliderEffect.
 */
using Xamarin.Forms;

namespace JALTETOR.Controls.Effects
{
    public class SliderEffect : RoutingEffect
    {
        public SliderEffect() : base("ObsaTra.SliderEffect")
        {
        }
    }
}
