/*
 * Shows a loading window, loads the cached email list, and then runs an InstantPLUS check against
 * the ElrorioConfig.xml file in the assembly directory. If the check returns anything but the
 * expected code, the application shuts down. Otherwise the main window is created, the loading
 * window is hidden, and the main window runs modally. Any error during startup, and any unhandled
 * dispatcher exception, is logged with the innermost exception's message.
 */
using System;
using System.Windows;

using PhotoLib;
using ElroRio.UI;
using com.softwarekey.ClientLib.InstantPLUS;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace ElroRio
{
    public partial class App : Application
    {
        /// <summary>
        /// The only InstantPLUS result that lets startup continue; any other value shuts the
        /// application down.
        /// </summary>
        private const int InstantPlusSuccess = 13108;

        private LoadingWindow lw = new LoadingWindow();
        private System.Timers.Timer timer = new System.Timers.Timer();

        public App()
        {
            Extensions = "";

            // add handler for unhandled exceptions
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
        }

        #region Unhandled Exception Handler

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // find the most inner exception
            Exception ex = e.Exception;
            // The loop has an empty body and walks to the innermost exception, so the log gets the
            // root cause instead of a wrapper's message.
            for (; ex.InnerException != null; ex = ex.InnerException) ;
            ClassIO.WriteLine(null, string.Format("ERROR: {0}", ex.Message), true);
        }

        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Shown before the email list load and the licence check, so the user sees a status
            // during both.
            lw.Show();
            lw.StatusText = "Loading...";

            CachedEmailList.Load();

            // InstantPLUS
            try
            {
                int result             = 0;
                string appSettingsFile = System.IO.Path.Combine(ElroRioUI.AppConfig.AssemblyDirectory, "ElrorioConfig.xml");
                // InstantPLUS developer ID
                string sInstantPlusId  = "YOUR_INSTANTPLUS_DEVELOPER_ID";

                result = Ip2LibManaged.CallInstantPLUSEx(IntPtr.Zero, 0, sInstantPlusId, appSettingsFile, string.Empty, string.Empty, string.Empty, 0, 0, 0);
                // A mismatch returns at once, so the main window is never created.
                if (result != InstantPlusSuccess)
                {
                    Application.Current.Shutdown();
                    return;
                }

                StartMainWindow();
            }
            catch (Exception exc)
            {
                for (; exc.InnerException != null; exc = exc.InnerException) ;
                ClassIO.WriteLine(null, string.Format("ERROR: {0} \n\t{1}", exc.Message, exc.StackTrace), true);
                this.Shutdown();
            }
        }

        private void StartMainWindow()
        {
            // The loading window is only hidden, never closed, so under the default
            // OnLastWindowClose mode it would keep the process alive after the main window closes.
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            try
            {
                ElroRioUI.MainWindow main = new ElroRioUI.MainWindow();
                this.MainWindow = main;
                lw.Hide();
                // ShowDialog blocks until the main window closes, so OnStartup does not return
                // until then.
                main.ShowDialog();
            }
            catch (Exception)
            {
                // OnStartup's handler logs the error and shuts the application down.
                throw;
            }
        }

        public string Extensions { get; private set; }
    }
}
