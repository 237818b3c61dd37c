using System;
using System.Windows.Controls;

namespace JALTETOR.WPF.Core.v3DViewWpf
{
    /// <summary>
    /// The native element of v3DViewViewRenderer: hosts the VTK 3D view.
    /// </summary>
    public class v3DViewWrapperWpf : Border, IDisposable
    {
        public v3DViewWrapperWpf()
        {
            UnderlyingControl = new v3DViewWpf();
            Child = UnderlyingControl;
        }

        public v3DViewWpf UnderlyingControl { get; }

        public void Dispose()
        {
            Child = null;
            UnderlyingControl.Dispose();
        }
    }
}
