// Stand-in for Kitware.VTK.RenderWindowControl (ActiViz .NET, not served here): the Windows Forms
// control holding a VTK render window. Compile-only stand-in, not run.
using System.Windows.Forms;

namespace Kitware.VTK
{
    public class RenderWindowControl : UserControl
    {
        public vtkRenderWindow RenderWindow { get; }
    }
}
