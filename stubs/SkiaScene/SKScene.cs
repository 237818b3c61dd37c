// Stand-in for SkiaScene's ISKScene / SKScene / ISKSceneRenderer (package SkiaScene, not served here):
// a scene drawn through a view transform that can be zoomed and moved.
using System;
using SkiaSharp;

namespace SkiaScene
{
    public interface ISKSceneRenderer
    {
        void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale);
    }

    public interface ISKScene
    {
        float MaxScale { get; set; }
        float MinScale { get; set; }
        /// <summary>View point that MoveToPoint brings a canvas point to.</summary>
        SKPoint ScreenCenter { get; set; }
        float GetScale();
        SKPoint GetCanvasPointFromViewPoint(SKPoint viewPoint);
        void Render(SKCanvas canvas);
        void Zoom(SKPoint point, float scale);
        void ZoomByScaleFactor(SKPoint point, float scaleFactor);
        void MoveToPoint(SKPoint point);
        void MoveByVector(SKPoint viewVector);
    }

    public class SKScene : ISKScene
    {
        private readonly ISKSceneRenderer _sceneRenderer;
        private SKMatrix _matrix = SKMatrix.Identity; // canvas -> view

        public SKScene(ISKSceneRenderer sceneRenderer)
        {
            _sceneRenderer = sceneRenderer;
        }

        public float MaxScale { get; set; } = 100;
        public float MinScale { get; set; } = 0.01f;
        public SKPoint ScreenCenter { get; set; }

        public float GetScale() => (float)Math.Sqrt(_matrix.ScaleX * _matrix.ScaleX + _matrix.SkewY * _matrix.SkewY);

        public SKPoint GetCanvasPointFromViewPoint(SKPoint viewPoint) =>
            _matrix.TryInvert(out var inverse) ? inverse.MapPoint(viewPoint) : viewPoint;

        public void Render(SKCanvas canvas)
        {
            canvas.Save();
            canvas.Concat(ref _matrix);
            _sceneRenderer.Render(canvas, 0, GetCanvasPointFromViewPoint(ScreenCenter), GetScale());
            canvas.Restore();
        }

        /// <summary>Sets the scale to <paramref name="scale"/>, keeping the canvas point where it is on the view.</summary>
        public void Zoom(SKPoint point, float scale) => ZoomByScaleFactor(point, scale / GetScale());

        /// <summary>Scales about a canvas point; a zoom that would leave MinScale..MaxScale is not done.</summary>
        public void ZoomByScaleFactor(SKPoint point, float scaleFactor)
        {
            var newScale = GetScale() * scaleFactor;
            if (newScale > MaxScale * 1.0001f || newScale < MinScale * 0.9999f) return;
            _matrix = _matrix.PreConcat(SKMatrix.CreateScale(scaleFactor, scaleFactor, point.X, point.Y));
        }

        /// <summary>Moves the scene so that the canvas point is shown at ScreenCenter.</summary>
        public void MoveToPoint(SKPoint point)
        {
            var viewPoint = _matrix.MapPoint(point);
            MoveByVector(ScreenCenter - viewPoint);
        }

        public void MoveByVector(SKPoint viewVector)
        {
            _matrix = _matrix.PostConcat(SKMatrix.CreateTranslation(viewVector.X, viewVector.Y));
        }
    }
}
