using JALTETOR.Controls.v3DView;
using JALTETOR.WPF.Core.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;

[assembly: ExportRenderer(typeof(v3DView), typeof(v3DViewViewRenderer))]
[assembly: ExportRenderer(typeof(Frame), typeof(ThumbFrameRenderer))]
