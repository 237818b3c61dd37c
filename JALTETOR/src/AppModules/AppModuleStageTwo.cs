/*
 * Autofac module whose Load calls RegisterPages then RegisterServices; both helpers are empty, so
 * loading it adds no registrations.
 */
using Autofac;

namespace JALTETOR.AppModules
{
    public class AppModuleStageTwo : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            RegisterPages(builder);

            RegisterServices(builder);
        }

        private void RegisterPages(ContainerBuilder builder)
        {

        }

        private void RegisterServices(ContainerBuilder builder)
        {

        }
    }
}
