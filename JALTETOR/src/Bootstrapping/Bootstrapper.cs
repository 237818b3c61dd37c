/*
 * Builds the app's child Autofac scope: it keeps the scope passed to the constructor and, in
 * Bootstrap, extends it with the AppModuleStageTwo registrations.
 */
using Autofac;
using JALTETOR.AppModules;

namespace JALTETOR.Bootstrapping
{
    public class Bootstrapper : IBootstrapper
    {
        private readonly ILifetimeScope _lifeTimeScopeFromWhichTheAppIsCreated;

        public Bootstrapper(ILifetimeScope lifeTimeScopeFromWhichTheAppIsCreated)
        {
            _lifeTimeScopeFromWhichTheAppIsCreated = lifeTimeScopeFromWhichTheAppIsCreated;
        }

        public ILifetimeScope Bootstrap()
        {
            // Each call creates a separate scope.
            return _lifeTimeScopeFromWhichTheAppIsCreated.BeginLifetimeScope(
                containerBuilder => containerBuilder.RegisterModule<AppModuleStageTwo>());
        }
    }
}
