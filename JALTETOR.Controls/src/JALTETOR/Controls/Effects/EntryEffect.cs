using Xamarin.Forms;

namespace JALTETOR.Controls.Effects
{
    /// <summary>
    /// The id "ObsaTra.EntryEffect" must match a platform effect exported under that group and
    /// name, or nothing is applied.
    /// </summary>
    public class EntryEffect: RoutingEffect
    {
        public EntryEffect() : base("ObsaTra.EntryEffect")
        {
        }
    }
    
}
