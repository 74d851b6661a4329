/*
 * Sets up log4net at startup and then hooks global handlers, so that unobserved task exceptions
 * are silenced and UI-thread exceptions are logged and swallowed instead of ending the
 * application.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DaltaRen
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {

        private log4net.ILog _log = log4net.LogManager.GetLogger("TicketFace");

        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before the handlers are hooked, so the logger is configured before anything can
            // be logged.
            log4net.Config.XmlConfigurator.Configure();
            RegisterEvents();
            base.OnStartup(e);
        }

        private void RegisterEvents()
        {
            TaskScheduler.UnobservedTaskException += (sender, args) => args.SetObserved();
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Only the stack trace is written, not the exception message or type.
            _log.Error(e.Exception.StackTrace);
            // Marking it handled keeps the application running.
            e.Handled = true;
        }
    }
}
