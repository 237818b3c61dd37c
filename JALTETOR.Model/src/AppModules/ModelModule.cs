/*
 * Registers the model-layer services with Autofac; every one except ParameterCache is a single
 * shared instance.
 */
using Autofac;
using JALTETOR.Model.Device;
using JALTETOR.Model.Models.App;
using JALTETOR.Model.Models.Camera;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Models.ViewerControl;
using JALTETOR.Model.Services;

namespace JALTETOR.Model.AppModules
{
  public class ModelModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      base.Load(builder);

      builder.RegisterType<AppsRepository>().As<IAppService>().SingleInstance();
      builder.RegisterType<CameraService>().As<ICameraService>().SingleInstance();
      // One CurrentDeviceService instance answers all four interfaces, so state changed through
      // one is seen through the others.
      builder.RegisterType<CurrentDeviceService>().As<IParameterService>().As<IDeviceService>().As<IJobService>().As<IUserService>().SingleInstance();
      // No lifetime is given, so each resolve creates a new ParameterCache.
      builder.RegisterType<ParameterCache>();
      builder.RegisterType<ViewerControlService>().As<IViewerControlService>().SingleInstance();
      // AsSelf lets AppsRepository and CameraService take the concrete DeviceManager and still get
      // this same singleton.
      builder.RegisterType<DeviceManager>().AsSelf().As<IDeviceManagerService>().SingleInstance();
    }
  }
}
