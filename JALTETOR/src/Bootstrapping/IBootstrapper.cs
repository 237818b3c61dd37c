using Autofac;

namespace JALTETOR.Bootstrapping
{
    public interface IBootstrapper
    {
        /// <summary>
        /// Gives the lifetime scope the app's later stages are resolved from.
        /// </summary>
        ILifetimeScope Bootstrap();
    }
}
