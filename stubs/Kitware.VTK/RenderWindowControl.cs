// Stand-in for Kitware.VTK.RenderWindowControl (ActiViz .NET, not served here): the Windows Forms
// control holding a VTK render window with one renderer. Compile-only stand-in, not run.
using System;
using System.Windows.Forms;

namespace Kitware.VTK
{
    public class RenderWindowControl : UserControl
    {
        public vtkRenderWindow RenderWindow { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            RenderWindow = vtkRenderWindow.New();
            RenderWindow.AddRenderer(new vtkRenderer());
            base.OnLoad(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) RenderWindow?.Dispose();
            base.Dispose(disposing);
        }
    }
}
