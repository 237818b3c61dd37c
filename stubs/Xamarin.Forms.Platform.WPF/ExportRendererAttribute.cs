// Stand-in for Xamarin.Forms.Platform.WPF.ExportRendererAttribute of the Xamarin.Forms.Platform.WPF package (not served
// here): registers a WPF renderer for a Forms element type. Compile-only stand-in, not run.
using System;

namespace Xamarin.Forms.Platform.WPF
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
