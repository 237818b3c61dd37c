// Stand-in for the Kitware.VTK rendering classes (ActiViz .NET, not served here): mappers, lookup
// tables, actors, renderer, render window, interactor, camera and widgets, only the members the WPF
// head's 3D view calls. Compile-only stand-in, not run.
namespace Kitware.VTK
{
    public class vtkLookupTable : vtkObject
    {
        public static vtkLookupTable New() => new vtkLookupTable();

        public void SetHueRange(double min, double max)
        {
        }

        public void SetSaturationRange(double min, double max)
        {
        }

        public void SetValueRange(double min, double max)
        {
        }

        public void SetRampToLinear()
        {
        }

        public void Build()
        {
        }

        public void SetTableRange(double min, double max)
        {
        }
    }

    public class vtkOpenGLPolyDataMapper : vtkAlgorithm
    {
        public static vtkOpenGLPolyDataMapper New() => new vtkOpenGLPolyDataMapper();

        public void SetColorModeToDefault()
        {
        }

        public void SetScalarVisibility(int visibility)
        {
        }

        public void SetVBOShiftScaleMethod(int method)
        {
        }

        public void SetScalarRange(double min, double max)
        {
        }

        public void SetLookupTable(vtkLookupTable lookupTable)
        {
        }
    }

    public class vtkProp : vtkObject
    {
    }

    public class vtkProperty : vtkObject
    {
        public void SetPointSize(float size)
        {
        }
    }

    public class vtkActor : vtkProp
    {
        public static vtkActor New() => new vtkActor();

        public void SetMapper(vtkOpenGLPolyDataMapper mapper)
        {
        }

        public vtkProperty GetProperty() => new vtkProperty();
    }

    public class vtkTextProperty : vtkObject
    {
        public void SetFontSize(int size)
        {
        }
    }

    public class vtkTextActor : vtkProp
    {
        public static vtkTextActor New() => new vtkTextActor();

        public void SetPosition2(double x, double y)
        {
        }

        public vtkTextProperty GetTextProperty() => new vtkTextProperty();
    }

    public class vtkAxesActor : vtkProp
    {
        public static vtkAxesActor New() => new vtkAxesActor();
    }

    public class vtkCamera : vtkObject
    {
        public void SetPosition(double x, double y, double z)
        {
        }

        public void SetFocalPoint(double x, double y, double z)
        {
        }

        public void SetViewUp(double x, double y, double z)
        {
        }
    }

    public class vtkRenderer : vtkObject
    {
        public void SetBackground(double r, double g, double b)
        {
        }

        public void AddActor(vtkProp actor)
        {
        }

        public void AddActor2D(vtkProp actor)
        {
        }

        public void RemoveActor(vtkProp actor)
        {
        }

        /// <summary>
        /// A new camera per call in this stub, unlike VTK, where the renderer returns its one
        /// active camera, so settings made on it persist.
        /// </summary>
        public vtkCamera GetActiveCamera() => new vtkCamera();

        public void ResetCamera()
        {
        }
    }

    public class vtkRendererCollection : vtkObject
    {
        /// <summary>
        /// A fresh renderer per call in this stub; VTK returns the first renderer added to the
        /// collection, or null if there is none.
        /// </summary>
        public vtkRenderer GetFirstRenderer() => new vtkRenderer();
    }

    public class vtkRenderWindow : vtkObject
    {
        public vtkRendererCollection GetRenderers() => new vtkRendererCollection();
    }

    public class vtkInteractorStyleTrackballCamera : vtkObject
    {
    }

    public class vtkOrientationMarkerWidget : vtkObject
    {
        public static vtkOrientationMarkerWidget New() => new vtkOrientationMarkerWidget();

        public void SetOutlineColor(double r, double g, double b)
        {
        }

        public void SetOrientationMarker(vtkProp marker)
        {
        }

        public void SetInteractor(vtkRenderWindowInteractor interactor)
        {
        }

        public void SetEnabled(int enabled)
        {
        }

        public void InteractiveOn()
        {
        }
    }

    public class vtkRenderWindowInteractor : vtkObject
    {
        /// <summary>
        /// Never raised in this stub; ActiViz raises these on mouse button presses in the
        /// interactor's window.
        /// </summary>
        public event vtkObjectEventHandler LeftButtonPressEvt;
        public event vtkObjectEventHandler MiddleButtonPressEvt;
        public event vtkObjectEventHandler RightButtonPressEvt;

        public static vtkRenderWindowInteractor New() => new vtkRenderWindowInteractor();

        public void SetInteractorStyle(vtkInteractorStyleTrackballCamera style)
        {
        }

        public void SetRenderWindow(vtkRenderWindow renderWindow)
        {
        }

        public void Render()
        {
        }
    }
}
