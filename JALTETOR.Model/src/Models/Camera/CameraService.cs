/*
 * Reads image containers from the current device into a CameraModel and turns a pixel in a shown
 * image into a PointModel of measured values. Containers come from a background loop that runs
 * between StartReading and StopReading, or from the one-shot ReadSingleContainer calls. Each
 * successful read adds the container to _cameraModel and then sets GrabberResetEvent, which
 * GrabImage waits on. The device is looked up through DeviceManager on every access, so a device
 * change applies to the next read.
 */
using JALTETOR.Model.Api;
using JALTETOR.Model.Device;
using JALTETOR.Model.Models.App;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using Microsoft.Extensions.Logging;
using LORVINOR.Foundation.Communication.Vsx.Message;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static JALTETOR.Model.Models.PointModel;

namespace JALTETOR.Model.Models.Camera
{
  public class CameraService:ICameraService
  {
    #region Members
    private readonly CameraModel _cameraModel;
    private readonly DeviceManager _deviceManager;
    private readonly ILogger<CameraService> _logger;
    private readonly IParameterService _parameterService;
    /// <summary>
    /// The loop reads this once per iteration, so clearing it in StopReading takes effect only
    /// after the iteration in progress ends. The loop also clears it itself when no device is
    /// current.
    /// </summary>
    private bool _runThread;
    private Task _grabberThread;
#endregion

    #region ICameraService Properties
    public bool Selftrigger { get; set; }
    public CameraModel CameraModel => _cameraModel;
    private ApiWrapper CurrentDevice => _deviceManager.CurrentDeviceData?.apiWrapper;
    #endregion
   
    #region Constructor
    /// <summary>
    /// The factory is invoked once here; ModelModule maps IParameterService to the shared
    /// CurrentDeviceService singleton.
    /// </summary>
    public CameraService(DeviceManager deviceManager, ILogger<CameraService> logger, Func<IParameterService> parameterService)
    {
      _deviceManager = deviceManager;
      _logger = logger;
      _parameterService = parameterService.Invoke();
      _cameraModel = new CameraModel();
    }
    #endregion

    #region ICameraService Methods
    /// <summary>
    /// One Set of the AutoResetEvent releases one waiter and resets it, and several Sets before a
    /// wait count as one. So true means at least one new container arrived since the last wait, not
    /// how many. The result is false on timeout or if the wait throws.
    /// </summary>
    public bool GrabImage(int timeout)
    {
      try
      {
       return GrabberResetEvent.WaitOne(timeout);
      }
      catch (Exception)
      {
       return false;
      }
    }

    public AutoResetEvent GrabberResetEvent { get; set; } = new AutoResetEvent(false);
   
    public void StartReading()
    {
      _runThread = true;
      _grabberThread = Task.Run(ReadContainer);
    }

    public void StopReading()
    {
      _runThread = false;
      // Blocks the caller until the loop sees the cleared flag, which can mean waiting out one
      // pending read of up to 1000 ms. The grabber is reset only after the loop has stopped.
      if (_grabberThread != null) Task.WhenAll(_grabberThread).Wait();
      CurrentDevice?.ResetGrabber();
    }

    /// <summary>
    /// Returns at once and does the read on a pool thread. The result is reported only through
    /// _cameraModel and GrabberResetEvent, so callers pair this with GrabImage. A failed read adds
    /// nothing and sets nothing.
    /// </summary>
    public void ReadSingleContainer(int waitTimeMs)
    {
      if (CurrentDevice == null) return;
      CurrentDevice.ResetGrabber();
      Task.Run(() =>
      {
        var res = CurrentDevice.GetDynamicContainer(waitTimeMs);
        if (!res.Result.Item1) return;
        _cameraModel.AddContainer(res.Result.Item2);
        GrabberResetEvent.Set();
      });
    }

    public Task<bool> ReadSingleContainerAwaitable(int waitTimeMs)
    {
      CurrentDevice?.ResetGrabber();
      return Task.Run(() =>
      {
        var res = CurrentDevice?.GetDynamicContainer(waitTimeMs);        
        // No current device (null res) and a failed read both yield false; only a success adds the
        // container and sets the event.
        if (res?.Result.Item1 != true) return false;
        _cameraModel.AddContainer(res.Result.Item2);
        GrabberResetEvent.Set();
        return true;
      });
    }
    #endregion

    #region Methods
    private async Task ReadContainer()
    {
      try
      {
        while (_runThread)
        {
          if (CurrentDevice == null)
          {
            // continue re-tests the cleared flag, so the loop ends instead of spinning without a
            // device.
            _runThread = false;
            continue;
          }

          if(Selftrigger)
            await _parameterService.SetParameter(eParameterSet.Current, ParameterId.TriggerSoftware, 1);
          var res = await CurrentDevice?.GetDynamicContainer(1000);
          // A failed read is retried at once, with no delay.
          if (!res.Item1)
          {
            continue;
          }

          _cameraModel.AddContainer(res.Item2);

          GrabberResetEvent.Set();
        }
      }
      catch (OperationCanceledException)
      {
        // ignored
      }
      catch (Exception)
      {
       // ignored
      }      
      _grabberThread = null;
    }

    public (bool success, string message) SaveContainer(int index, string filename)
    {
      // The container stays in the cache (and on show), so it is not disposed here.
      var container = _cameraModel.GetContainer(index);
      {
        if (container is not null)
        {
          return ApiWrapper.SaveData(filename, container);
        }
        else
          return (false, "No container found");
      }
    }

    /// <summary>
    /// Each image type fills the values it can give and sets the Invalid flag of each one it
    /// cannot. index is passed unchanged to every _cameraModel lookup.
    /// </summary>
    public PointModel GetCursorInformation(s2DPoint point, e2DViewerImageTypes currentType, int index = -1, bool addOffset = false)
    {
      PointModel pointModel = new PointModel
      {
        ImageCoord = point
      };
      switch (currentType)
      {
        case e2DViewerImageTypes.Disparity:
        case e2DViewerImageTypes.Left:
          float worldcoordinateX = 0, worldcoordinateY = 0, worldcoordinateZ = 0;
          var disparityImage = _cameraModel.GetImage(DataTagNames.DisparityC, index);
          var transformation = _cameraModel.GetTransformation(index);
          var disparityDescriptor = _cameraModel.GetDisparityDescriptor(index);
          var leftRectifiedImage = _cameraModel.GetImage(DataTagNames.LeftRectified, index);
          var leftRawImage = _cameraModel.GetImage(DataTagNames.LeftRaw, index);
          int x = point.X, y = point.Y;
          // With addOffset, point is taken in left-rectified coordinates and shifted into
          // disparity coordinates. The gray-value lookup below subtracts the same offsets, so it
          // then reads the rectified pixel at the original point.
          if (addOffset && disparityDescriptor != null)
          {
            x += (int)disparityDescriptor.OffsetLeftRectifiedToDisparityU;
            y += (int)disparityDescriptor.OffsetLeftRectifiedToDisparityV;
          }          

          try
          {
            if (x >= 0 && y >= 0 && disparityImage != null && transformation != null && disparityDescriptor != null)
            {
              var m = transformation.TransformationMatrix;
              // Disparity uses two bytes per pixel and LinePitch bytes per row, so x = 10, y = 2
              // and LinePitch = 1280 read bytes 2580 and 2581.
              var curPixel = BitConverter.ToUInt16(disparityImage.Data, y * disparityImage.LinePitch + x * 2);
              // A pixel equal to InvalidDataValue gives NaN coordinates, and a scaled disparity of
              // zero or below gives infinity. Only a positive disparity is triangulated.
              if (curPixel != disparityImage.InvalidDataValue)
              {
                //world coordinates
                float dispAbsolute = curPixel * (float)disparityImage.CoordinateScale +
                                     (float)disparityImage.CoordinateOffset;
                float u = (float)disparityDescriptor.PrincipalPointU - 0.5f;
                float v = (float)disparityDescriptor.PrincipalPointV - 0.5f;
                if (dispAbsolute > 0.0f)
                {
                  // With Baseline 0.1, dispAbsolute 20, FocalLength 1000 and PrincipalPointU 320.5
                  // (so u = 320), factor = 0.005, and x = 420 gives dX = 0.5 and dZ = 5. (dX, dY,
                  // dZ, 1) is then multiplied as a row vector by the matrix, with M41 to M43 as
                  // the translation.
                  var factor = (float)disparityDescriptor.Baseline / dispAbsolute;
                  float dX = (x - u) * factor;
                  float dY = (y - v) * factor;
                  float dZ = (float)disparityDescriptor.FocalLength * factor;
                  worldcoordinateX = m.M11 * dX + m.M21 * dY + m.M31 * dZ + m.M41;
                  worldcoordinateY = m.M12 * dX + m.M22 * dY + m.M32 * dZ + m.M42;
                  worldcoordinateZ = m.M13 * dX + m.M23 * dY + m.M33 * dZ + m.M43;
                }
                else
                {
                  worldcoordinateX = float.PositiveInfinity;
                  worldcoordinateY = float.PositiveInfinity;
                  worldcoordinateZ = float.PositiveInfinity;
                }
              }
              else
              {
                worldcoordinateX = float.NaN;
                worldcoordinateY = float.NaN;
                worldcoordinateZ = float.NaN;
              }
              // Disparity is read again from the same pixel and scaled without CoordinateOffset,
              // so it can differ from dispAbsolute, and it is set even for an invalid pixel. A
              // value that truncates to 2048 becomes NaN.
              pointModel.Disparity = BitConverter.ToUInt16(disparityImage.Data, disparityImage.LinePitch * (y) + (x) * 2) * (float)disparityImage.CoordinateScale;
              if ((ushort)pointModel.Disparity == Convert.ToUInt16("2048", 10)) pointModel.Disparity = float.NaN;
            }
            else
            {
              pointModel.WorldCoordXInvalid = true;
              pointModel.WorldCoordYInvalid = true;
              pointModel.WorldCoordZInvalid = true;
              pointModel.DisparityInvalid = true;
              pointModel.AmplitudeInvalid = true;
            }
            // Rectified images are read at one byte per pixel. Without a rectified image or a
            // descriptor, the raw left image is read at the unshifted point, and every measured
            // value is flagged invalid, even ones computed above.
            if (leftRectifiedImage != null && disparityDescriptor != null)
            {
              var posXRect = x - (int)disparityDescriptor.OffsetLeftRectifiedToDisparityU;
              var posYRect = y - (int)disparityDescriptor.OffsetLeftRectifiedToDisparityV;              
              pointModel.GrayValue = leftRectifiedImage.Data[leftRectifiedImage.LinePitch * posYRect + posXRect];
            }            
            else if (leftRawImage != null)
            {
              pointModel.WorldCoordXInvalid = true;
              pointModel.WorldCoordYInvalid = true;
              pointModel.WorldCoordZInvalid = true;
              pointModel.DisparityInvalid = true;
              pointModel.AmplitudeInvalid = true;
              pointModel.GrayValue = leftRawImage.Data[leftRawImage.LinePitch * point.Y + point.X];
            }
            else pointModel.GrayValueInvalid = true;
          }
          catch (Exception)
          {
            // Any exception in these lookups, such as an index past the image data, flags every
            // value invalid. World coordinates keep whatever was computed before the throw.
            pointModel.WorldCoordXInvalid = true;
            pointModel.WorldCoordYInvalid = true;
            pointModel.WorldCoordZInvalid = true;
            pointModel.DisparityInvalid = true;
            pointModel.GrayValueInvalid = true;
            pointModel.AmplitudeInvalid = true;
          }
          

          pointModel.WorldCoord = new s3DPoint
          {
            X = worldcoordinateX,
            Y = worldcoordinateY,
            Z = worldcoordinateZ
          };
          break;
        // Reads amplitude and the three calibrated images as signed 16-bit pixels, two bytes each;
        // gray value and disparity are always flagged invalid here.
        case e2DViewerImageTypes.Amplitude:
        case e2DViewerImageTypes.Distance:
          pointModel.GrayValueInvalid = true;
          pointModel.WorldCoordXInvalid = true;
          pointModel.WorldCoordYInvalid = true;
          pointModel.WorldCoordZInvalid = true;
          pointModel.DisparityInvalid = true;
          var amplitudeImage = _cameraModel.GetImage(DataTagNames.Amplitude, index);
          if (amplitudeImage != null) pointModel.Amplitude = BitConverter.ToInt16(amplitudeImage.Data, amplitudeImage.LinePitch * point.Y + point.X * 2);
          else pointModel.AmplitudeInvalid = true;
          // Calibrated values go into WorldCoord as raw integers with no scale or offset. An axis
          // whose image is missing stays 0 and is flagged invalid below.
          float calibratedFactorX = 0, calibratedFactorY = 0, calibratedFactorZ = 0;
          var calibratedCoordinateXImage = _cameraModel.GetImage(DataTagNames.CalibratedA, index);
          var calibratedCoordinateYImage = _cameraModel.GetImage(DataTagNames.CalibratedB, index);
          var calibratedCoordinateZImage = _cameraModel.GetImage(DataTagNames.CalibratedC, index);
          if (calibratedCoordinateXImage != null) calibratedFactorX = BitConverter.ToInt16(calibratedCoordinateXImage.Data, calibratedCoordinateXImage.LinePitch * point.Y + point.X * 2);
          if (calibratedCoordinateYImage != null) calibratedFactorY = BitConverter.ToInt16(calibratedCoordinateYImage.Data, calibratedCoordinateYImage.LinePitch * point.Y + point.X * 2);
          if (calibratedCoordinateZImage != null) calibratedFactorZ = BitConverter.ToInt16(calibratedCoordinateZImage.Data, calibratedCoordinateZImage.LinePitch * point.Y + point.X * 2);
          pointModel.WorldCoord = new s3DPoint
          {
            X = calibratedFactorX,
            Y = calibratedFactorY,
            Z = calibratedFactorZ
          };
          pointModel.WorldCoordXInvalid = calibratedCoordinateXImage == null;
          pointModel.WorldCoordYInvalid = calibratedCoordinateYImage == null;
          pointModel.WorldCoordZInvalid = calibratedCoordinateZImage == null;
          break;
        // Only a gray value can be given: one byte per pixel of the right raw image at the
        // unshifted point, flagged invalid if the lookup throws.
        case e2DViewerImageTypes.Right:
          var rightRawImage = _cameraModel.GetImage(DataTagNames.RightRaw, index);
          pointModel.WorldCoordXInvalid = true;
          pointModel.WorldCoordYInvalid = true;
          pointModel.WorldCoordZInvalid = true;
          pointModel.DisparityInvalid = true;
          pointModel.AmplitudeInvalid = true;
          pointModel.GrayValueInvalid = rightRawImage == null;
          if (rightRawImage != null)
          {
            try
            {
              pointModel.GrayValue = rightRawImage.Data[rightRawImage.LinePitch * point.Y + point.X];
            }
            catch
            {
              pointModel.GrayValueInvalid = true;
            }
          }
          break;
        default:
          pointModel.WorldCoordXInvalid = true;
          pointModel.WorldCoordYInvalid = true;
          pointModel.WorldCoordZInvalid = true;
          pointModel.DisparityInvalid = true;
          pointModel.GrayValueInvalid = true;
          pointModel.AmplitudeInvalid = true;
          break;
      }     

      return pointModel;
    }
#endregion
  }
}
