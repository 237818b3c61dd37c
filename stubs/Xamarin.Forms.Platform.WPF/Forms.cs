// Stand-in for Xamarin.Forms.Forms of the Xamarin.Forms.Platform.WPF package (not served here):
// Init sets up Forms for the WPF head. Compile-only stand-in, not run.
namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init()
        {
        }
    }
}
