/*
 * Autofac module that registers file opening and configuration-building types; each is
 * InstancePerLifetimeScope, so one instance is shared within a lifetime scope while every child
 * scope gets its own.
 */
using Autofac;
using JALTETOR.Utils.Config;
using JALTETOR.Utils.Config.Build;
using JALTETOR.Utils.Files.Opening;
using Microsoft.Extensions.Configuration;

namespace JALTETOR.AppModules
{
    public class AppModuleStageZero : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MultiFilesOpener>().As<IMultiFilesOpener>().InstancePerLifetimeScope();
            // Consumers in one scope share the same ConfigurationBuilder and the sources added to
            // it.
            builder.RegisterType<ConfigurationBuilder>().As<IConfigurationBuilder>().InstancePerLifetimeScope();
            builder.RegisterType<ConfigBuilderFromStreamsOfJsonConfigFiles>().As<IConfigBuilderFromStreamsOfJsonConfigFiles>().InstancePerLifetimeScope();
            builder.RegisterType<ConfigCreator>().As<IConfigCreator>().InstancePerLifetimeScope();
        }
    }
}
