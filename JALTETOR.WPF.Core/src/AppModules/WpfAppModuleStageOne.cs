/*
 * Autofac module that first registers the shared stage-one module, then binds the WPF file-picking
 * and file-save implementations to their interfaces, giving every resolve a fresh instance.
 */
using Autofac;
using JALTETOR.AppModules;
using JALTETOR.Utils.Xamarin.Files.Picking;
using JALTETOR.Utils.Xamarin.Files.Saving;
using JALTETOR.WPF.Core.Utils.FilePickingNS;
using JALTETOR.WPF.Core.Utils.FileSaveNS;

namespace JALTETOR.WPF.Core.AppModules
{
    /// <summary>
    /// The app module in the WPF project
    /// </summary>
    public class WpfAppModuleStageOne:Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<AppModuleStageOne>();
            builder.RegisterType<FilePicking>().As<IFilePicking>().InstancePerDependency();
            builder.RegisterType<FileSave>().As<IFileSave>().InstancePerDependency();

        }
    }
}
