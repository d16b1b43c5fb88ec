/*
 * Prepares a WPF application at start. The static constructor turns debugger state and
 * command-line switches into error-reporting flags, once and before any instance exists. OnStartup
 * then starts error reporting with product and build metadata and takes an inter-process lock.
 * While reporting is active, it routes dispatcher, app-domain and unobserved-task exceptions to
 * one handler. It then loads settings and language before initialising the tooth-selection
 * control. Exit releases the lock again.
 */
#region

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using DentalConfig;
using WPFToothSelectionControlv2;

#endregion

namespace ZendeNo.InterOp._FENDELOR
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [DllImport("kernel32.dll")]
        private static extern bool IsDebuggerPresent();

        internal static readonly bool ErrorReportingExceptionHandlingActive;

        internal static readonly bool ErrorReportingThrowTraceAsException;

        private static bool DebuggerIsPresent;

        static App()
        {
            // A managed or native debugger counts as present unless -errorReportDebug is given,
            // which makes the process act as if undebugged; for example, attached with no switches
            // gives true.
            DebuggerIsPresent = (Debugger.IsAttached || IsDebuggerPresent())
                                && !Environment.CommandLine.Contains("-errorReportDebug");
            // -noErrorReport turns reporting off in every case; otherwise reporting runs whenever
            // no debugger is counted.
            ErrorReportingExceptionHandlingActive = (!DebuggerIsPresent
                                                     || Environment.CommandLine.Contains("-errorReportDebug"))
                                                    && !Environment.CommandLine.Contains("-noErrorReport");
            // Takes the same conditions as the flag above plus the absence of
            // -noTraceAsDebugException, so it can only be true when that flag is true.
            ErrorReportingThrowTraceAsException = (!DebuggerIsPresent || Environment.CommandLine.Contains("-errorReportDebug"))
                                                  && !Environment.CommandLine.Contains("-noErrorReport")
                                                  && !Environment.CommandLine.Contains("-noTraceAsDebugException");
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Application.Startup"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.StartupEventArgs"/> that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ErrorReporting.OnApplicationStartup();
            ErrorReporting.AddMetaData("WelnodorProductName", VersionUtil.ProductName);
            ErrorReporting.AddMetaData("WelnodorBuildString", VersionUtil.EngineBuildString);
            ErrorReporting.AddMetaData("WelnodorBuildNumber", VersionUtil.EngineBuildShort);
            ErrorReporting.AddMetaData("BuildSystemString", BuildInfo.BuildSystemString);
            ErrorReporting.AddMetaData("MetaDataAppStartupTime", DateTime.Now.ToString());
            
            // Takes the inter-process lock that app_Exit hands back through
            // ApplicationShutdownInfo.
            DAccessSynchronizer.InitMutexOnce(this);

            // Under a counted debugger no handlers are attached, so unhandled exceptions behave as
            // if this class did not hook them.
            if (ErrorReportingExceptionHandlingActive)
            {
                DispatcherUnhandledException += App_DispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += HandleDomainException;
                System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            }

            // Before the window lists the parts, which takes its mapping file and texts from these.
            Config.LoadSettingsAndLanguage();

            DentalLCTSC.Init(6u);

            Exit += app_Exit;
        }

        private void app_Exit(object sender, ExitEventArgs e)
        {
            // release inter process lock
            DAccessSynchronizer.ApplicationShutdownInfo();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher running after the report instead
            // of ending the application.
            e.Handled = true;
            UnhandeledException(e.Exception);
        }

        /// <summary>
        /// The one sink for all three hooks, and public for other callers. If reporting itself
        /// throws, a message box shows the reporting failure, followed by the original exception
        /// and its stack trace. When e is null, only the failure is shown.
        /// </summary>
        public static void UnhandeledException(Exception e)
        {
            try
            {
                ErrorReporting.HandleException(e, false);
            }
            catch (Exception ex)
            {
                var exceptionText = "";
                if (e != null)
                    exceptionText += e + "\n" + e.StackTrace;
                var text = ErrorReporting.ErrorOccured + "\n\n" + ex + "\n\n" + exceptionText;
                SolverenMessageBox.Show(text, ErrorReporting.ErrorReportHeader);
            }
        }

        private static void HandleDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; the as-cast then passes null, which
            // UnhandeledException tolerates.
            UnhandeledException(e.ExceptionObject as Exception);
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            UnhandeledException(e.Exception);
        }

    }
}
