/*
 * A WPF user control that shows a 3D point cloud through VTK and raises MouseClicked when a mouse
 * button is pressed in the view. When the render control loads, the control builds a VTK pipeline
 * (points plus a per-point depth array, then a vertex glyph filter, mapper and actor) and starts a
 * 20 ms timer. ShowPoints turns each incoming frame into flat coordinate and depth arrays inside a
 * buffer taken from a RenderMultiBuffer pool. On each tick, Render takes the buffer handed over
 * for drawing, copies it into VTK and draws it, then returns the buffer to the pool. ShowPoints,
 * Render and SetPosition hold a read lock, while Dispose and SetVisible take the write lock, so
 * teardown and visibility changes wait until no frame is being filled or drawn.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using JALTETOR.Annotations;
using JALTETOR.Model.Models.Camera;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Utils.Datatypes;
using JALTETOR.ViewModels;
using Kitware.VTK;
using Xamarin.Forms;
using Image = JALTETOR.Model.Models.Camera.Image;

namespace JALTETOR.WPF.Core.v3DViewWpf
{
    /// <summary>
    /// Interaction logic for v3DViewWpf.xaml
    /// </summary>
    public partial class v3DViewWpf : UserControl, IDisposable, INotifyPropertyChanged
    {
        public v3DViewWpf()
        {
            this.InitializeComponent();
        }

        #region Definitions

        /// <summary>
        /// Message shown in place of the cloud. Setting any value other than the empty string,
        /// including null, also switches IsNoImageTextVisible to Visible; setting the empty string
        /// hides it.
        /// </summary>
        public string NoImageText
        {
            get => _noImageText;
            set
            {
                if (string.Equals(_noImageText, value, StringComparison.Ordinal))
                    return;
                _noImageText = value;
                OnPropertyChanged();
                IsNoImageTextVisible = value != string.Empty ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Bindable visibility of the message text. It raises PropertyChanged only on a real
        /// change, so repeated frames with the same text cause no extra binding updates.
        /// </summary>
        public Visibility IsNoImageTextVisible
        {
            get => _isNoImageTextVisible;
            set
            {
                if (_isNoImageTextVisible == value)
                    return;
                _isNoImageTextVisible = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Cleared by SetVisible(false). While false, ShowPoints drops frames and Render draws
        /// nothing.
        /// </summary>
        private bool _vtkVisible = true;
        private string _noImageText;
        private Visibility _isNoImageTextVisible;

        private vtkRenderer _renderer;
        private vtkRenderWindow _renderWindow;
        private vtkRenderWindowInteractor _renderWindowInteractor;
        private Camera _camera;
        /// <summary>
        /// Set once the pipeline exists and cleared first in Dispose. ShowPoints, Render and
        /// SetPosition return early when it is false, and RenderTimer returns it to decide whether
        /// the timer keeps running.
        /// </summary>
        private bool _vtkInited;
        private bool _cameraSetToPoints;
        private vtkActor _actor;
        private vtkPoints _points;
        private vtkPolyData _polyData;
        private vtkOpenGLPolyDataMapper _mapper;
        private vtkTextActor _textActor;
        private vtkVertexGlyphFilter _vertexFilter;
        private vtkLookupTable _bwLut;
        private vtkLookupTable _colorLut;
        private vtkShortArray _depths;
        private vtkAxesActor _axes;
        private vtkOrientationMarkerWidget _widget;

        /// <summary>
        /// Pool of sRenderData shared between ShowPoints and Render. ShowPoints takes a calculation
        /// buffer and either hands it over with SetRenderBuffer or puts it back with Enqueue.
        /// Render takes the handed-over buffer and always enqueues it again.
        /// </summary>
        private RenderMultiBuffer<sRenderData> _renderBuffers = new RenderMultiBuffer<sRenderData>();
        /// <summary>
        /// Guards the VTK objects. The frame and camera paths take read locks, and Dispose and
        /// SetVisible take the write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _disposeLock = new ReaderWriterLockSlim();

        /// <summary>
        /// One prepared frame. CalcPoints holds x,y,z triples and CalcDepth holds one short per
        /// point, used as the colouring scalar. The arrays start with length 1, only grow, and are
        /// reused across frames. PointsToRender counts the valid entries, not the array length.
        /// </summary>
        private class sRenderData
        {
            public int PointsToRender;
            public float RangeMin;
            public float RangeMax;
            public ColorFormatId ColorFormat;
            public float[] CalcPoints = new float[1];
            public short[] CalcDepth = new short[1];
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Takes the first renderer of the hosted render window on the first load only. After
        /// building the pipeline it marks VTK as ready and then starts the timer, so the first tick
        /// already sees a complete pipeline.
        /// </summary>
        private void RenderControl_OnLoad(object sender, EventArgs e)
        {
            if (_renderWindow == null)
            {
                this._renderWindow = this.RenderControl.RenderWindow;
                this._renderer = _renderWindow.GetRenderers().GetFirstRenderer();
                _renderer.SetBackground(0, 0, 0);
            }

            InitViewer();
            _vtkInited = true;
            // Xamarin.Forms repeats this timer as long as the callback returns true. RenderTimer
            // returns _vtkInited, so the timer stops after Dispose.
            Device.StartTimer(TimeSpan.FromMilliseconds(20), RenderTimer);
        }

        /// <summary>
        /// Builds the whole VTK pipeline and the buffer pool. It must run after _renderWindow and
        /// _renderer are set, because the interactor, the actors and the orientation widget attach
        /// to them.
        /// </summary>
        private void InitViewer()
        {
            //Create render window interactor, for interaction with windows needed
            this._renderWindowInteractor = vtkRenderWindowInteractor.New();
            vtkInteractorStyleTrackballCamera tballstyle = new vtkInteractorStyleTrackballCamera();
            this._renderWindowInteractor.SetInteractorStyle(tballstyle);
            this._renderWindowInteractor.SetRenderWindow(_renderWindow);

            //Create polydata storage for output data
            this._polyData = vtkPolyData.New();
            this._points = vtkPoints.New();
            // Float storage is required because Render copies a float[] straight into this array's
            // memory. The same applies to the short array below and the short[] copied into it.
            this._points.SetDataTypeToFloat();
            this._depths = vtkShortArray.New();
            this._depths.SetName("DepthArray");
            this._polyData.SetPoints(this._points);
            // The depth array is the active scalar, so the mapper colours each point by its depth
            // through the lookup table within the range that Render sets each frame.
            this._polyData.GetPointData().SetScalars(this._depths);
            this._polyData.GetPointData().SetActiveScalars("DepthArray");

            //Create filter to convert points to usable vtk mapper format
            this._vertexFilter = vtkVertexGlyphFilter.New();
            this._vertexFilter.SetInputData(_polyData);
            this._vertexFilter.Update();

            this._mapper = vtkOpenGLPolyDataMapper.New();
            this._mapper.SetInputData(_polyData);
            this._mapper.SetColorModeToDefault();
            this._mapper.SetScalarVisibility(3);
            this._mapper.SetVBOShiftScaleMethod(0);
            // The mapper ends up reading the vertex filter's output, which gives every point a
            // vertex cell so that bare points are drawn.
            this._mapper.SetInputConnection(this._vertexFilter.GetOutputPort());
            this._mapper.Update();

            //Actor in scene, properties are configured here
            this._actor = vtkActor.New();
            this._actor.SetMapper(this._mapper);
            this._actor.GetProperty().SetPointSize(1);

            //Text actor
            this._textActor = vtkTextActor.New();
            this._textActor.SetPosition2(1, 1);
            this._textActor.GetTextProperty().SetFontSize(25);

            //Lookup tables: grayscale ramp and default color table
            this._bwLut = vtkLookupTable.New();
            this._bwLut.SetSaturationRange(0, 0);
            this._bwLut.SetHueRange(0, 0);
            this._bwLut.SetValueRange(0, 1);
            this._bwLut.SetRampToLinear();
            this._bwLut.Build();
            this._colorLut = vtkLookupTable.New();

            this._renderer.AddActor(this._actor);
            this._renderer.AddActor2D(this._textActor);

            //Axis marker
            this._axes = vtkAxesActor.New();
            this._widget = vtkOrientationMarkerWidget.New();
            this._widget.SetOutlineColor(255, 255, 255);
            this._widget.SetOrientationMarker(this._axes);
            this._widget.SetInteractor(_renderWindowInteractor);
            this._widget.SetEnabled(1);
            this._widget.InteractiveOn();

            //Mouse button event handlers
            this._renderWindowInteractor.LeftButtonPressEvt += _renderWindowInteractor_ButtonPressEvt;
            this._renderWindowInteractor.MiddleButtonPressEvt += _renderWindowInteractor_ButtonPressEvt;
            this._renderWindowInteractor.RightButtonPressEvt += _renderWindowInteractor_ButtonPressEvt;

            // Three buffers let ShowPoints fill one while Render holds another and a third waits
            // to be drawn.
            this._renderBuffers.Enqueue( new sRenderData());
            this._renderBuffers.Enqueue(new sRenderData());
            this._renderBuffers.Enqueue(new sRenderData());
        }
        
        /// <summary>
        /// Clears _vtkInited under the write lock, so calls already holding the read lock finish
        /// first and later ones return early. It removes the actors from the renderer before
        /// disposing them, and detaches the mouse handlers before disposing the interactor.
        /// </summary>
        public void Dispose()
        {
            this._disposeLock.EnterWriteLock();
            try
            {
                this._vtkInited = false;
                _renderer?.RemoveActor(this._actor);
                _renderer?.RemoveActor(this._textActor);
                this._camera = null;
                this._actor?.Dispose();
                this._points?.Dispose();
                this._polyData?.Dispose();
                this._textActor?.Dispose();
                this._mapper?.Dispose();
                this._bwLut?.Dispose();
                this._colorLut?.Dispose();
                this._depths?.Dispose();
                this._axes?.Dispose();
                this._widget?.Dispose();
                this._vertexFilter?.Dispose();

                if (this._renderWindowInteractor != null)
                {
                    this._renderWindowInteractor.LeftButtonPressEvt -= _renderWindowInteractor_ButtonPressEvt;
                    this._renderWindowInteractor.MiddleButtonPressEvt -= _renderWindowInteractor_ButtonPressEvt;
                    this._renderWindowInteractor.RightButtonPressEvt -= _renderWindowInteractor_ButtonPressEvt;
                    this._renderWindowInteractor.Dispose();
                }

                this.RenderControl.Dispose();
                this.Wfh.Dispose();
            }
            finally
            {
                this._disposeLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Switches the camera to one of the five preset views. It does nothing before the first
        /// drawn frame, because Render creates _camera only then.
        /// </summary>
        public void SetPosition(e3DCameraPosition positionFormat)
        {
            this._disposeLock.EnterReadLock();
            try
            {
                if (!this._vtkInited) return;
                switch (positionFormat)
                {
                    case e3DCameraPosition.Front:
                        this._camera?.FrontView();
                        break;
                    case e3DCameraPosition.Top:
                        this._camera?.TopView();
                        break;
                    case e3DCameraPosition.Left:
                        this._camera?.LeftView();
                        break;
                    case e3DCameraPosition.Right:
                        this._camera?.RightView();
                        break;
                    case e3DCameraPosition.Bottom:
                        this._camera?.BottomView();
                        break;
                }
            }
            finally
            {
                this._disposeLock.ExitReadLock();
            }
        }

        public void ShowPoints(DoubleBuffer3D data, float rangeMin, float rangeMax, ColorFormatId colorFormat)
        {
            // A non-empty information text replaces the cloud with a message and skips the frame.
            // An empty text clears the message again. A skipped frame is released all the same.
            if (!this._vtkInited || !this._vtkVisible)
            {
                data.Dispose();
                return;
            }
            // The early checks above run before the read lock is taken, so the frame is released
            // even while the control is hidden or torn down.
            if (data.InformationText != string.Empty)
            {
                if (data.InformationText != NoImageText)
                    NoImageText = data.InformationText;
                data.Dispose();
                return;
            }

            // A real frame after a message clears NoImageText, which in turn hides the message
            // text.
            if (data.InformationText == string.Empty && NoImageText != string.Empty)
                NoImageText = data.InformationText;

            this._disposeLock.EnterReadLock();
            try
            {
                // Two input layouts are handled: a disparity image with its calibration and
                // transformation, or three calibrated coordinate images. If neither is complete,
                // pointcount stays 0 and the buffer goes back to the pool.
                var r = this._renderBuffers.GetCalculationBuffer();
                int pointcount = 0;
                if (data.DisparityData != null && data.Transformation != null && data.DisparityDescriptor != null)
                {
                    using (var d = data.DisparityData)
                    {
                        Transformation transformation = data.Transformation;
                        DisparityDescriptor desc = data.DisparityDescriptor;
                        float f = (float)desc.FocalLength;
                        // Every pixel could give a point, so l sizes the arrays. Only pixels with
                        // a valid, positive value are written, and pointcount tracks how many.
                        int l = d.Width * d.Height;
                        float ss = 0.5f;
                        // Shifts the principal point by half a pixel before the column and line
                        // indices are measured against it.
                        float cx = (float)desc.PrincipalPointU - ss;
                        float cy = (float)desc.PrincipalPointV - ss;
                        float basel = (float)desc.Baseline;
                        float scale = (float)d.CoordinateScale;
                        float offset = (float)d.CoordinateOffset;
                        ushort data_invalid_value = (ushort)d.InvalidDataValue;

                        // System.Numerics uses row vectors, so the point is multiplied as [x y z
                        // 1] times the matrix. M41 to M43 are the translation, and each output
                        // axis reads one matrix column.
                        System.Numerics.Matrix4x4 transmatrix = transformation.TransformationMatrix;
                        ushort v;
                        float depth, factor, cx2, cy2, cz2, p_x, p_y, p_z;
                        uint pi = 0;
                        int di, sp;
                        float t14, t24, t34, t11, t21, t31, t12, t22, t32, t13, t23, t33;

                        t11 = transmatrix.M11;
                        t21 = transmatrix.M21;
                        t31 = transmatrix.M31;
                        t14 = transmatrix.M41;
                        t12 = transmatrix.M12;
                        t22 = transmatrix.M22;
                        t32 = transmatrix.M32;
                        t24 = transmatrix.M42;
                        t13 = transmatrix.M13;
                        t23 = transmatrix.M23;
                        t33 = transmatrix.M33;
                        t34 = transmatrix.M43;

                        r.PointsToRender = l;
                        // Arrays are reallocated only when too small. For example, a 640x480 frame
                        // needs 921600 floats, and a later smaller frame reuses them.
                        if (r.CalcPoints.Length < (l * 3))
                            r.CalcPoints = new float[l * 3];

                        if (r.CalcDepth.Length < l)
                            r.CalcDepth = new short[l];

                        // Each sample is two bytes. Line starts are LinePitch bytes apart, and di
                        // advances by 2 per column within the line.
                        for (int line = 0; line < d.Height; line++)
                        {
                            di = 0;
                            sp = line * d.LinePitch;
                            for (int column = 0; column < d.Width; column++)
                            {
                                // Builds an unsigned 16-bit value from the low byte followed by
                                // the high byte.
                                v = (ushort)(d.Data[sp + di] | (d.Data[sp + di + 1] << 8)); //marshal.copy is not faster on wpf native.

                                if (v != data_invalid_value)
                                {
                                    // The raw value is scaled and offset first. Values that come
                                    // out zero or negative give no point, which also keeps the
                                    // division below away from zero.
                                    depth = (float)((v * scale) + offset);
                                    if (depth > 0)
                                    {
                                        // Back-projects the pixel using factor = baseline / value.
                                        // For example, v=100, scale 0.25 and offset 0 give 25.
                                        // With baseline 0.1 and f 500, factor is 0.004 and cz2 is
                                        // 2.0. Column 340 with cx 319.5 gives cx2 = 20.5 * 0.004 =
                                        // 0.082.
                                        factor = basel / depth;
                                        cx2 = (column - cx) * factor;
                                        cy2 = (line - cy) * factor;
                                        cz2 = f * factor;

                                        p_x = (t11 * cx2 + t21 * cy2 + t31 * cz2 + t14);
                                        p_y = (t12 * cx2 + t22 * cy2 + t32 * cz2 + t24);
                                        p_z = (t13 * cx2 + t23 * cy2 + t33 * cz2 + t34);

                                        // The colouring scalar is the transformed z, truncated to
                                        // short.
                                        r.CalcDepth[pointcount] = (short)(p_z);
                                        r.CalcPoints[pi++] = p_x;
                                        r.CalcPoints[pi++] = p_y;
                                        r.CalcPoints[pi++] = p_z;
                                        pointcount++;
                                    }
                                }
                                di += 2;
                            }
                        }
                    }
                }
                else if (data.CalibratedA != null && data.CalibratedB != null && data.CalibratedC != null)
                {
                    // The using blocks release all three images when the block ends, like the
                    // disparity image above.
                    using (Image dx = data.CalibratedA)
                    using (Image dy = data.CalibratedB)
                    using (Image dz = data.CalibratedC)
                    {
                        int di, sampleOffset;
                        int pi = 0;
                        short z;
                        short x = 0;
                        short y = 0;
                        // A z sample equal to dz.AxisMin marks an invalid pixel. Such pixels are
                        // skipped without reading x or y.
                        double invalid = dz.AxisMin;
                        int l = dx.Width * dx.Height;
                        
                        r.PointsToRender = l;
                        if (r.CalcPoints.Length < (l * 3))
                            r.CalcPoints = new float[l * 3];

                        if (r.CalcDepth.Length < l)
                            r.CalcDepth = new short[l];

                        for (int line = 0; line < dx.Height; line++)
                        {
                            di = 0;
                            sampleOffset = line * dx.LinePitch;

                            for (int column = 0; column < dx.Width; column++)
                            {
                                sampleOffset = line * dx.LinePitch + di;

                                // The three images are read at the same byte offset, so they must
                                // share width, height and line pitch. Samples are signed 16-bit
                                // values in low byte, high byte order, and they are stored as
                                // coordinates without scaling.
                                z = (short)(dz.Data[sampleOffset] | (dz.Data[sampleOffset + 1] << 8));
                                if (z != (int)invalid)
                                {
                                    x = (short)(dx.Data[sampleOffset] |
                                                (dx.Data[sampleOffset + 1] << 8)); //marshal.copy is not faster on wpf native.
                                    y = (short)(dy.Data[sampleOffset] | (dy.Data[sampleOffset + 1] << 8));

                                    r.CalcDepth[pointcount] = z;
                                    r.CalcPoints[pi++] = x;
                                    r.CalcPoints[pi++] = y;
                                    r.CalcPoints[pi++] = z;
                                    pointcount++;
                                }

                                di += 2;
                            }
                        }
                    }
                }

                r.RangeMin = rangeMin;
                r.RangeMax = rangeMax;
                r.ColorFormat = colorFormat;
                // This overwrites the full pixel count set earlier with the number of points
                // actually written.
                r.PointsToRender = pointcount;
                // A frame with no points goes back to the pool instead of replacing the drawn
                // cloud, so the previous cloud stays on screen.
                if (pointcount != 0)
                    this._renderBuffers.SetRenderBuffer(r);
                else
                    this._renderBuffers.Enqueue(r);

                data.Dispose();
            }
            finally
            {
                this._disposeLock.ExitReadLock();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Called by the timer every 20 ms. Render does the work, and the return value keeps or
        /// stops the timer.
        /// </summary>
        private bool RenderTimer()
        {
            Render();
            return this._vtkInited;
        }

        /// <summary>
        /// Draws the most recently handed-over frame, if there is one, and returns its buffer to
        /// the pool.
        /// </summary>
        private void Render()
        {
            sRenderData data = null;
            this._disposeLock.EnterReadLock();
            try
            {
                if (!this._vtkInited || !this._vtkVisible) return;
                data = this._renderBuffers.GetRenderBuffer();
                if (data == null) return;

                // Resizes the VTK arrays first, so Marshal.Copy writes into memory large enough
                // for PointsToRender points: three floats per point and one short per point.
                this._points.SetNumberOfPoints(data.PointsToRender);
                this._depths.SetNumberOfTuples(data.PointsToRender);
                Marshal.Copy(data.CalcPoints, 0, this._points.GetVoidPointer(0), data.PointsToRender * 3);
                Marshal.Copy(data.CalcDepth, 0, this._depths.GetVoidPointer(0), data.PointsToRender);

                this._mapper.SetScalarRange(data.RangeMin, data.RangeMax);
                // Marks both arrays as changed so the pipeline rereads them on the next render.
                this._points.Modified();
                this._depths.Modified();
                // Gray maps the frame's range onto the grayscale ramp built in InitViewer. Color
                // switches the mapper to the second lookup table. Any other format keeps the table
                // already set.
                switch (data.ColorFormat)
                {
                    case ColorFormatId.Color:
                        this._mapper.SetColorModeToDefault();
                        this._bwLut.SetTableRange(data.RangeMin, data.RangeMax);
                        this._mapper.SetLookupTable(this._colorLut);
                        break;
                    case ColorFormatId.Gray:
                        this._bwLut.SetTableRange(data.RangeMin, data.RangeMax);
                        this._mapper.SetLookupTable(this._bwLut);
                        break;
                }

                // The first drawn frame creates the camera and applies the front view instead of
                // calling the interactor's Render. Later frames render through the interactor.
                if (_camera == null)
                {
                    _camera = new Camera(_renderer, _renderWindowInteractor);
                    this._camera.FrontView();
                    this._cameraSetToPoints = true;
                }
                else
                {
                    this._renderWindowInteractor.Render();
                }
            }
            finally
            {
                this._renderBuffers.Enqueue(data);
                this._disposeLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Every left, middle or right button press in the VTK view is forwarded as a parameterless
        /// MouseClicked event.
        /// </summary>
        private void _renderWindowInteractor_ButtonPressEvt(vtkObject sender, vtkObjectEventArgs e)
        {
            MouseClicked?.Invoke();
        }

        public event Action MouseClicked;

        #endregion

        /// <summary>
        /// Takes the write lock, so no frame is being filled or drawn while the flag and the grid
        /// visibility change.
        /// </summary>
        public void SetVisible(bool vis)
        {
            this._disposeLock.EnterWriteLock();
            try
            {
                this._vtkVisible = vis;
                this.ViewerGrid.Visibility = vis ? Visibility.Visible : Visibility.Hidden;

                // When hiding, the buffer waiting to be drawn is taken and put back into the pool,
                // so a frame prepared before hiding is not drawn when the view becomes visible
                // again.
                if(!vis)
                {
                    this._renderBuffers.Enqueue(this._renderBuffers.GetRenderBuffer());
                }
            }
            finally
            {
                this._disposeLock.ExitWriteLock();
            }
        }
    }
}
