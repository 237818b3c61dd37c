/*
 * Routes to the platform effect exported as ObsaTra.PickerEffect.
 */
using Xamarin.Forms;

namespace JALTETOR.Controls.Effects
{
    public class PickerEffect : RoutingEffect
    {
        public PickerEffect() : base("ObsaTra.PickerEffect")
        {
        }
    }
}
