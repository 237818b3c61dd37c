// Stand-in for the Kitware.VTK rendering classes (ActiViz .NET, not served here): mappers, lookup
// tables, actors, renderer, render window, interactor, camera and widgets, only the members the WPF
// head's 3D view calls. Compile-only stand-in, not run.
using System.Collections.Generic;

namespace Kitware.VTK
{
    public class vtkScalarsToColors : vtkObject
    {
        public double[] TableRange { get; } = { 0, 1 };

        public void SetTableRange(double min, double max)
        {
            TableRange[0] = min;
            TableRange[1] = max;
        }
    }

    public class vtkLookupTable : vtkScalarsToColors
    {
        public double[] HueRange { get; } = { 0, 0.66667 };
        public double[] SaturationRange { get; } = { 1, 1 };
        public double[] ValueRange { get; } = { 1, 1 };
        public bool LinearRamp { get; private set; }

        public static vtkLookupTable New() => new vtkLookupTable();

        public void SetHueRange(double min, double max) => (HueRange[0], HueRange[1]) = (min, max);
        public void SetSaturationRange(double min, double max) => (SaturationRange[0], SaturationRange[1]) = (min, max);
        public void SetValueRange(double min, double max) => (ValueRange[0], ValueRange[1]) = (min, max);
        public void SetRampToLinear() => LinearRamp = true;
        public void Build() => Modified();
    }

    public class vtkMapper : vtkAlgorithm
    {
        public double[] ScalarRange { get; } = { 0, 1 };
        public int ScalarVisibility { get; private set; } = 1;
        public vtkScalarsToColors LookupTable { get; private set; }

        public void SetColorModeToDefault()
        {
        }

        public void SetScalarVisibility(int visibility) => ScalarVisibility = visibility;

        public void SetScalarRange(double min, double max) => (ScalarRange[0], ScalarRange[1]) = (min, max);

        public void SetLookupTable(vtkScalarsToColors lookupTable) => LookupTable = lookupTable;
    }

    public class vtkOpenGLPolyDataMapper : vtkMapper
    {
        public int VBOShiftScaleMethod { get; private set; }

        public static vtkOpenGLPolyDataMapper New() => new vtkOpenGLPolyDataMapper();

        public void SetVBOShiftScaleMethod(int method) => VBOShiftScaleMethod = method;
    }

    public class vtkProp : vtkObject
    {
    }

    public class vtkProperty : vtkObject
    {
        public float PointSize { get; private set; } = 1;

        public void SetPointSize(float size) => PointSize = size;
    }

    public class vtkActor : vtkProp
    {
        private readonly vtkProperty _property = new vtkProperty();

        public vtkMapper Mapper { get; private set; }

        public static vtkActor New() => new vtkActor();

        public void SetMapper(vtkMapper mapper) => Mapper = mapper;

        public vtkProperty GetProperty() => _property;
    }

    public class vtkTextProperty : vtkObject
    {
        public int FontSize { get; private set; } = 12;

        public void SetFontSize(int size) => FontSize = size;
    }

    public class vtkTextActor : vtkProp
    {
        private readonly vtkTextProperty _textProperty = new vtkTextProperty();

        public double[] Position2 { get; } = { 0.1, 0.1 };

        public static vtkTextActor New() => new vtkTextActor();

        public void SetPosition2(double x, double y) => (Position2[0], Position2[1]) = (x, y);

        public vtkTextProperty GetTextProperty() => _textProperty;
    }

    public class vtkAxesActor : vtkProp
    {
        public static vtkAxesActor New() => new vtkAxesActor();
    }

    public class vtkCamera : vtkObject
    {
        public double[] Position { get; } = { 0, 0, 1 };
        public double[] FocalPoint { get; } = { 0, 0, 0 };
        public double[] ViewUp { get; } = { 0, 1, 0 };

        public void SetPosition(double x, double y, double z) => (Position[0], Position[1], Position[2]) = (x, y, z);
        public void SetFocalPoint(double x, double y, double z) => (FocalPoint[0], FocalPoint[1], FocalPoint[2]) = (x, y, z);
        public void SetViewUp(double x, double y, double z) => (ViewUp[0], ViewUp[1], ViewUp[2]) = (x, y, z);
    }

    public class vtkRenderer : vtkObject
    {
        private readonly vtkCamera _camera = new vtkCamera();

        public List<vtkProp> Actors { get; } = new List<vtkProp>();
        public double[] Background { get; } = { 0, 0, 0 };

        public void SetBackground(double r, double g, double b) => (Background[0], Background[1], Background[2]) = (r, g, b);

        public void AddActor(vtkProp actor) => Actors.Add(actor);

        public void AddActor2D(vtkProp actor) => Actors.Add(actor);

        public void RemoveActor(vtkProp actor) => Actors.Remove(actor);

        public vtkCamera GetActiveCamera() => _camera;

        public void ResetCamera() => Modified();
    }

    public class vtkRendererCollection : vtkObject
    {
        private readonly List<vtkRenderer> _renderers = new List<vtkRenderer>();

        public void AddItem(vtkRenderer renderer) => _renderers.Add(renderer);

        public vtkRenderer GetFirstRenderer() => _renderers.Count > 0 ? _renderers[0] : null;
    }

    public class vtkRenderWindow : vtkObject
    {
        private readonly vtkRendererCollection _renderers = new vtkRendererCollection();

        public static vtkRenderWindow New() => new vtkRenderWindow();

        public void AddRenderer(vtkRenderer renderer) => _renderers.AddItem(renderer);

        public vtkRendererCollection GetRenderers() => _renderers;

        public void Render() => Modified();
    }

    public class vtkInteractorObserver : vtkObject
    {
        public vtkRenderWindowInteractor Interactor { get; private set; }
        public int Enabled { get; private set; }

        public void SetInteractor(vtkRenderWindowInteractor interactor) => Interactor = interactor;

        public void SetEnabled(int enabled) => Enabled = enabled;
    }

    public class vtkInteractorStyleTrackballCamera : vtkInteractorObserver
    {
    }

    public class vtkOrientationMarkerWidget : vtkInteractorObserver
    {
        public double[] OutlineColor { get; } = { 1, 1, 1 };
        public vtkProp OrientationMarker { get; private set; }
        public bool Interactive { get; private set; }

        public static vtkOrientationMarkerWidget New() => new vtkOrientationMarkerWidget();

        public void SetOutlineColor(double r, double g, double b) => (OutlineColor[0], OutlineColor[1], OutlineColor[2]) = (r, g, b);

        public void SetOrientationMarker(vtkProp marker) => OrientationMarker = marker;

        public void InteractiveOn() => Interactive = true;
    }

    public class vtkRenderWindowInteractor : vtkObject
    {
        public event vtkObjectEventHandler LeftButtonPressEvt;
        public event vtkObjectEventHandler MiddleButtonPressEvt;
        public event vtkObjectEventHandler RightButtonPressEvt;

        public vtkInteractorObserver InteractorStyle { get; private set; }
        public vtkRenderWindow RenderWindow { get; private set; }

        public static vtkRenderWindowInteractor New() => new vtkRenderWindowInteractor();

        public void SetInteractorStyle(vtkInteractorObserver style)
        {
            InteractorStyle = style;
            style.SetInteractor(this);
        }

        public void SetRenderWindow(vtkRenderWindow renderWindow) => RenderWindow = renderWindow;

        public void Render() => RenderWindow?.Render();
    }
}
