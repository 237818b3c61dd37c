using Kitware.VTK;

namespace JALTETOR.WPF.Core.v3DViewWpf
{
    /// <summary>
    /// Puts the VTK camera at a fixed side of the point cloud (sensor frame: x right, y down, z away from the
    /// sensor) and zooms it to fit the cloud.
    /// </summary>
    public class Camera
    {
        private readonly vtkRenderer _renderer;
        private readonly vtkRenderWindowInteractor _interactor;

        public Camera(vtkRenderer renderer, vtkRenderWindowInteractor interactor)
        {
            _renderer = renderer;
            _interactor = interactor;
        }

        /// <summary>Looks from the sensor into the scene.</summary>
        public void FrontView() => LookFrom(0, 0, -1, 0, -1, 0);

        /// <summary>Looks down from above, far points at the top.</summary>
        public void TopView() => LookFrom(0, -1, 0, 0, 0, 1);

        /// <summary>Looks up from below, far points at the top.</summary>
        public void BottomView() => LookFrom(0, 1, 0, 0, 0, 1);

        public void LeftView() => LookFrom(-1, 0, 0, 0, -1, 0);

        public void RightView() => LookFrom(1, 0, 0, 0, -1, 0);

        private void LookFrom(double x, double y, double z, double upX, double upY, double upZ)
        {
            var camera = _renderer.GetActiveCamera();
            camera.SetFocalPoint(0, 0, 0);
            camera.SetPosition(x, y, z);
            camera.SetViewUp(upX, upY, upZ);
            // Keeps the direction just set and moves the camera back until every actor is in view.
            _renderer.ResetCamera();
            _interactor.Render();
        }
    }
}
