/*
 * A view that builds its layout when it is created and, when disposed, passes the disposal on to
 * its ColorRangeView.
 */
using System;
using JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageBarView : ContentView, IDisposable
    {
        public ImageBarView()
        {
            // Builds the compiled XAML layout, and it runs before anything else can use the view.
            InitializeComponent();
        }

        public void Dispose()
        {
            ColorRangeView.Dispose();
        }
    }
}
