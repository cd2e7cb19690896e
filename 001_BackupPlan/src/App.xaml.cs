/*
 * Enforces a single running instance and turns unhandled UI-thread exceptions into an error
 * dialog. At startup it creates two named mutexes, one session-local and one in the Global
 * namespace. If either already existed, the other instance's window is brought forward and this
 * one shuts down before base startup runs. Dispatcher exceptions are shown with localized text and
 * marked handled.
 */
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using Utility;

namespace BackupPlan
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static fields keep the owned mutexes referenced for the whole life of the process.
        /// </summary>
        private static Mutex _mutex = null;
        private static Mutex _globalMutex = null;

        public App()
        {
            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Process unhandled exception
            string errorMessage = string.Format("{0}: {1}", LanguageControl.Get_String("str_unhandled_exception"), e.Exception.Message);
            MessageBox.Show(errorMessage, LanguageControl.Get_String("str_error_title"), MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops the dispatcher from ending the application after
            // the dialog is closed.
            e.Handled = true;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            string mutexName = "BackupPlan_{9910B05F-BA5A-4D5F-93BF-362244048DB8}";
            bool isCreated, isCreatedG;
            _mutex = new Mutex(true, mutexName, out isCreated);
            _globalMutex = new Mutex(true, @"Global\" + mutexName, out isCreatedG);
            // An out flag is false when a mutex with that name already existed, so another
            // instance holds it.
            if (!isCreated || !isCreatedG)
            {
                List<Process> SameProcess = new List<Process>();
                SameProcess.Add(Process.GetCurrentProcess());
                Win32Helper.ShowProcessWindowActive("BackupPlan", "BackupPlan", SameProcess);
                // Returning here skips base.OnStartup, so this instance never finishes starting.
                this.Shutdown();
                return;
            }

            base.OnStartup(e);
        }
    }
}
