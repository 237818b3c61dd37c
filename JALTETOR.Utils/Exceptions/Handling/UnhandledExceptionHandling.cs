/*
 * Logs exceptions that nothing caught by hooking the app domain's unhandled-exception event and
 * the task scheduler's unobserved-task-exception event. It adds the handlers at most once per
 * instance.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Utils.Exceptions.Handling
{
    public interface IUnhandledExceptionHandling
    {
        void RegisterIfNotAlreadyRegistered();
    }

    /// <summary>
    /// Logs exceptions nothing caught: those of the app domain and of unobserved tasks.
    /// </summary>
    public class UnhandledExceptionHandling : IUnhandledExceptionHandling
    {
        private readonly bool _observeTaskExceptions;
        private readonly ILogger<UnhandledExceptionHandling> _logger;
        /// <summary>
        /// Keeps a second call from adding the handlers again, which would log every exception
        /// twice.
        /// </summary>
        private bool _registered;

        /// <param name="observeTaskExceptions">Marks unobserved task exceptions as observed after logging them.</param>
        public UnhandledExceptionHandling(bool observeTaskExceptions, ILogger<UnhandledExceptionHandling> logger)
        {
            _observeTaskExceptions = observeTaskExceptions;
            _logger = logger;
        }

        public void RegisterIfNotAlreadyRegistered()
        {
            if (_registered) return;
            _registered = true;
            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
                _logger.LogCritical(e.ExceptionObject as Exception, "Unhandled exception");
            TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                _logger.LogError(e.Exception, "Unobserved task exception");
                // Marking the exception observed keeps the runtime from escalating it under its
                // unobserved-task policy.
                if (_observeTaskExceptions) e.SetObserved();
            };
        }
    }
}
