using Autofac;
using JALTETOR.AppModules;

namespace JALTETOR.WPF.Core.AppModules
{
    /// <summary>
    /// The app module in the WPF project
    /// </summary>
    public class WpfAppModuleStageZero:Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // This module only brings in the shared stage-zero registrations; it adds no WPF
            // services of its own.
            builder.RegisterModule<AppModuleStageZero>();

        }
    }
}
