/*
 * Sets the UI culture and starts logging when the application object is built. On startup it logs
 * the version and OS, shows the typed main window and hooks both unhandled-exception events.
 * ProceedAfterIntro asks the policy for factors and sends the main window to a no-factors page,
 * the factor status page, or a failure page chosen by error code. Diagnostics.Start runs before
 * any Log call here, because Log does nothing until logging exists. Diagnostics.Stop runs on exit.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MfaFactorManagement.Intro;
using MfaFactorManagement.Model;
using MfaFactorManagement.Policy;
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private App()
        {
            // Must run first, since every Diagnostics.Log call made before it is dropped.
            Diagnostics.Start();

            // Fallback culture. Any exception below leaves this value in place, but only argument
            // exceptions are logged; the others pass silently.
            var locale = "en-US";
            try
            {
                locale =  CultureInfo.CurrentUICulture.Name.ToString();
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "Got locale: " + locale);
            }
            catch(Exception exception)
            {
                if (exception is ArgumentNullException || exception is ArgumentException)
                {
                    locale = "en-US";
                    Diagnostics.Log("FactorManagement", Diagnostics.Severity.WARNING, "Unable to resolve locale, setting to default EN-US. Reason: " + exception);
                }
            }
            
            // Sets the UI culture of the startup thread, which the generated Resources class uses
            // by default to pick localized strings for the pages.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(locale);
        }

        private void LogOsVersion()
        {
            var os_version = Environment.OSVersion.ToString();
            var architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";

            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "The Operating System is: " + os_version + " and the architecture is: " + architecture);
        }

        protected override void OnStartup(StartupEventArgs e)
        {

            var appVersion = Assembly.GetEntryAssembly().GetName().Version;
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "Factor management application " + appVersion + " starting");

            this.LogOsVersion();

            // The window is shown before the exception handlers below are attached, so those
            // handlers cover only exceptions raised after this point.
            this.MainWindow = new MainWindow();
            MainWindow.Show();
            
            //Handle and log all Exceptions that have not been handled by the app, and is about to crash it.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            // UI-thread exceptions take the default isTerminating of true. Handled is never set,
            // so WPF carries on with its own handling after the entry is logged.
            this.DispatcherUnhandledException += OnUnhandledUIExecption;

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "Factor management application exiting");
            Diagnostics.Stop();
            base.OnExit(e);
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may be an object that is not an Exception. The as-cast then yields
            // null, and LogException writes only the heading with no details.
            LogException(e.ExceptionObject as Exception, e.IsTerminating);
        }

        private void OnUnhandledUIExecption(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogException(e.Exception);
        }

        /// <summary>
        /// Walks the InnerException chain, adding each message and stack trace in turn. For
        /// example, an exception wrapping one inner exception gives four lines, outer exception
        /// first.
        /// </summary>
        private void LogException(Exception exception, bool isTerminating = true)
        {
            var sB_exceptionMessage = new StringBuilder();
            while (exception != null)
            {
                sB_exceptionMessage.AppendLine(exception.Message);
                sB_exceptionMessage.AppendLine(exception.StackTrace);
                exception = exception.InnerException;
            }

            if(isTerminating)
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, "Program is terminating as unhandled exception thrown: " + sB_exceptionMessage.ToString());
            }
            else
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, "Unhandled exception thrown (not terminating): " + sB_exceptionMessage.ToString());
            }
        }
        

        public void MainWindowNavigate(Page page)
        {
            MainWindow.Navigate(page);
        }

        /// <summary>
        /// Hides Application.MainWindow behind a typed view. The getter returns null if the base
        /// window is not a MainWindow, and only this class can set it.
        /// </summary>
        public new MainWindow MainWindow
        {
            get { return base.MainWindow as MainWindow; }
            private set { base.MainWindow = value; }
        }

        public static bool IsRemoteSession
        {
            // True when the process runs in a Remote Desktop (terminal server) session, as
            // reported by the Windows Forms SystemInformation API.
            get { return System.Windows.Forms.SystemInformation.TerminalServerSession; }
        }

        /// <summary>
        /// Chooses the next main-window page from the factor list the policy yields.
        /// </summary>
        public void ProceedAfterIntro()
        {
            try
            {

            var factors = DiscoveryApi.GetInstance().FactorsFromPolicy();

            // Null and empty lists are treated alike: with no factors, the status page has nothing
            // to show.
            if (factors == null || factors.Count == 0)
            {
                this.MainWindowNavigate(new NoPolicyFactors());
                return;
            }
            MainWindowNavigate(new FactorStatus());
            }
            catch (FactorStatusException FSE)
            {
                // Each known error code picks a failure page variant. SYSTEM_ERROR uses the
                // default constructor, the engine-unavailable case uses the NoSignedEngine status,
                // and all other codes use the Hidden status with a generic failure message.
                switch (FSE.ErrorCode)
                {
                    case ErrorCode.SYSTEM_ERROR:
                        Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, string.Format("Checking AllFactors on actions failed. Possibly engine service disabled. Error message: {0} and code {1}", FSE.Message, FSE.ErrorCode));
                        MainWindowNavigate(new FailurePage
                        {
                            Heading = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title,
                            Description = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_There_was_an_internal_system_error_Text,
                            ErrorMessage = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_The_MFA_engine_is_not_available_Text + "\n\n" + MfaFactorManagement.Properties.Resources.FailurePage_Action_Text
                        });
                        break;
                    case ErrorCode.ENGINE_NOT_AVAILABLE:
                        Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, string.Format("Checking AllFactors on actions failed. Engine not available. Error message: {0} and code {1}", FSE.Message, FSE.ErrorCode));
                        MainWindowNavigate(new FailurePage(FailurePage.EnrollmentStatus.NoSignedEngine)
                        {
                            Heading = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title,
                            Description = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_There_was_an_internal_system_error_Text,
                            ErrorMessage = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_The_MFA_engine_is_not_available_Text + "\n\n" + MfaFactorManagement.Properties.Resources.FailurePage_Action_Text
                        });
                        break;
                    default:
                        Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, string.Format("Checking AllFactors on actions failed. Unexpected FactorStatusException. Error message: {0} and code {1}", FSE.Message, FSE.ErrorCode));
                        MainWindowNavigate(new FailurePage(FailurePage.EnrollmentStatus.Hidden)
                        {
                            Heading = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title,
                            Description = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_There_was_an_internal_system_error_Text,
                            ErrorMessage = MfaFactorManagement.Properties.Resources.Error_System_Failure
                        });
                        break;
                }
            }
            catch (Exception e)
            {
                // Any other exception gets the same page as an unknown FactorStatusException. This
                // catch must stay after the specific one, because C# rejects a general catch
                // placed before a more specific one.
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, string.Format("Checking AllFactors on actions failed unexpectedly. Error message: {0}", e.Message));
                MainWindowNavigate(new FailurePage(FailurePage.EnrollmentStatus.Hidden)
                {
                    Heading = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title,
                    Description = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_There_was_an_internal_system_error_Text,
                    ErrorMessage = MfaFactorManagement.Properties.Resources.Error_System_Failure
                });
            }
        }
    }
}
