/*
 * Builds a factor status page that stays hidden, behind a loading indicator shown only after a
 * short delay, while it checks that a policy is installed, clears enrollment data held by the
 * discovery API, lists the policy's factors and then lists its actions. The factor list is reduced
 * to one Bluetooth and one fingerprint factor, wrapped in status controls, and ordered by each
 * control's supported and enrolled state. A failure in a step is logged and the page navigates to
 * a failure or no-policy page. A telemetry EULA link is shown only when the telemetry policy is
 * enabled, and opens a localized HTML file.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Intro;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Actions;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Policy;
using MfaFactorManagement.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace MfaFactorManagement
{
    /// <summary>
    /// Interaction logic for FactorStatus.xaml
    /// </summary>
    public partial class FactorStatus : Page
    {
        /// <summary>
        /// Returns the shared instance on every access instead of keeping a copy in this page.
        /// </summary>
        private DiscoveryApi DiscoveryApi
        {
            get
            {
                return DiscoveryApi.GetInstance();
            }
        }
        private Common.Navigator navigator;
        /// <summary>
        /// Delays the loading indicator by 200 ms so that loads finishing sooner never show it.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };

        public FactorStatus()
        {
            InitializeFactorStatus();
        }

        private void InitializeFactorStatus()
        {
            navigator = new Common.Navigator();

            // Starting before the Tick handler is attached is harmless, since ticks are dispatched
            // on this UI thread and cannot run until the constructor returns.
            timer.Start();
            timer.Tick += (_, __) =>
            {
                // Stopping on the first tick makes the timer fire only once.
                timer.Stop();
                PageLoading.Visibility = Visibility.Visible;
            };

            InitializeComponent();

            // The content stays collapsed until the Loaded handler has filled both lists.
            MainGrid.Visibility = Visibility.Collapsed;

            // Each step is awaited in order, and a navigation requested inside a step does not end
            // this handler early.
            Loaded += async (_, __) =>
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "Loading Factor Status Page.");
                await CheckPolicy();
                DiscoveryApi.ClearFactorEnrollmentData();
                await AddFactorList();
                await AddActionList();
                DiscoveryApi api = DiscoveryApi.GetInstance();
                VersionNumber.Text = api.GetVersionNumber();
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "Factor Status Page has been loaded.");
                // If loading ends within 200 ms the timer is still running and is stopped here, so
                // the indicator never appears after the content.
                if (timer.IsEnabled)
                {
                    timer.Stop();
                }
                PageLoading.Visibility = Visibility.Hidden;
                MainGrid.Visibility = Visibility.Visible;
            };
        }

        private async Task CreateActionControl(AAction action)
        {
            // The row is added to the panel before SetAction is awaited, so rows keep the policy's
            // order.
            var actionLine = new ActionStatusControl();
            ActionList.Children.Add(actionLine);
            await actionLine.SetAction(action);
        }

        private async Task AddActionList()
        {
            try
            {
                // Actions are read before the panel is cleared, so a policy failure leaves the
                // existing rows in place.
                var actions = DiscoveryApi.ActionsFromPolicy();
                ActionList.Children.Clear();
                foreach (var action in actions)
                {
                    if (action.Enabled && action.Shown)
                        await CreateActionControl(action);
                }
            }
            catch (PolicyAccessException exception)
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, exception.Message);
                // A policy failure leads to a failure page with enrollment hidden and a way back
                // to the intro page; any other exception leads to a generic engine failure page.
                var target = new FailurePage(FailurePage.EnrollmentStatus.Hidden)
                { 
                    ReturnHomePage = new WhatIsMfa(), 
                    Heading = Properties.Resources.NoPolicy_Heading, 
                    Description = Properties.Resources.LoginFactorControl_GetOsAuthStatus_Getting_policy_from_registry_failed_Text, 
                    ErrorMessage = Properties.Resources.LoginFactorControl_GetOsAuthStatus_Policy_not_available_Text 
                };
                NavigationService.Navigate(target);
            }
            catch (Exception exception)
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, exception.Message);
                var target = new FailurePage()
                {
                    Heading = Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title,
                    Description = Properties.Resources.FailurePage_ErrorCode_There_was_an_internal_system_error_Text,
                    ErrorMessage = Properties.Resources.FailurePage_ErrorCode_The_MFA_engine_is_not_available_Text + "\n\n" + Properties.Resources.FailurePage_Action_Text
                };
                NavigationService.Navigate(target);
            }
        }

        /// <summary>
        /// Leaves exactly one of a secure/soft factor pair in the list, and leaves the list
        /// unchanged if either name has no factor. Example: secure supported, soft enrolled and
        /// soft supported removes the secure one; neither supported removes the soft one.
        /// </summary>
        private async Task removeDuplicateFactors(List<AFactor> factors, string secureFactorName, string softFactorName)
        {
            var secureFactor = DiscoveryApi.GetFactor(secureFactorName);
            var softFactor = DiscoveryApi.GetFactor(softFactorName);

            if (secureFactor == null || softFactor == null)
            {
                return;
            }

            // Because of short-circuiting, enrollment of the soft factor is only queried when the
            // secure factor is supported.
            bool removeSoftFactor = secureFactor.IsFactorSupported() && !(await softFactor.IsFactorEnrolled());
            if (removeSoftFactor)
            {
                factors.Remove(softFactor);
            }
            else if (softFactor.IsFactorSupported())
            {
                factors.Remove(secureFactor);
            }
            else
            {
                factors.Remove(softFactor);
            }
        }

        /// <summary>
        /// Comparing with true means a null or false supported flag, or a supported factor whose
        /// enrolled flag is null, falls into NotSupported.
        /// </summary>
        private SupportEnrollStatus GetStatusOrder(FactorStatusControl factor)
        {
            if (factor.isFactorSupported == true && factor.isFactorEnrolled == false) return SupportEnrollStatus.SupportedNotEnrolled;
            if (factor.isFactorSupported == true && factor.isFactorEnrolled == true) return SupportEnrollStatus.SupportedEnrolled;
            else return SupportEnrollStatus.NotSupported;
        }

        private async Task AddFactorList()
        {
            try
            {
                FactorList.Children.Clear();
                var factors = DiscoveryApi.GetInstance().FactorsFromPolicy();

                // Show only one Bluetooth factor with priority goes to secure factor
                await removeDuplicateFactors(factors, Model.Factors.BluetoothFactor.SecureEngineName, Model.Factors.BluetoothFactor.SoftEngineName);

                // Show only one Fingerprint factor with priority goes to secure factor
                await removeDuplicateFactors(factors, "SecureFP", "SoftFP");

                // Each control is initialized before sorting because the sort key reads the
                // support and enrollment state that Initialize sets.
                var sortedList = new List<FactorStatusControl>();
                foreach (var factor in factors)
                {
                    var ctrl = new FactorStatusControl();
                    await ctrl.Initialize(factor);
                    sortedList.Add(ctrl);
                }

                // Controls are ordered by the numeric value of SupportEnrollStatus, and OrderBy is
                // stable, so controls in the same group keep the policy's order.
                sortedList = sortedList.OrderBy(l => GetStatusOrder(l)).ToList();

                foreach (var ctrl in sortedList)
                {
                    FactorList.Children.Add(ctrl);
                }

            }
            catch (PolicyAccessException ex)
            {
                // A missing policy leads to the no-policy page, while an engine error leads to a
                // failure page that also shows the engine's error code.
                Diagnostics.Log("FactorStatus", Diagnostics.Severity.FAILURE, "Could not retrieve policy needed to show factor status: " + ex.Message);
                NavigationService.Navigate(new NoPolicy());
            }
            catch (EngineError ex)
            {
                Diagnostics.Log("FactorStatus", Diagnostics.Severity.FAILURE, "Failed to initialize factor status: " + ex.Message);
                var target = new FailurePage(FailurePage.EnrollmentStatus.Hidden)
                { 
                    ReturnHomePage = new WhatIsMfa(), 
                    Heading = Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title, 
                    ErrorMessage = Properties.Resources.EnrollFactorControl_CheckEnrolledFactor_Unable_to_retrieve_the_current_enrollment_status_of_the_available_factors_Text + "\n\n" + Properties.Resources.FailurePage_Action_Text, 
                    ErrorCode = ex.ErrorCode
                };
                NavigationService.Navigate(target);
            }
            catch (Exception ex)
            {
                Diagnostics.Log("FactorStatus", Diagnostics.Severity.FAILURE, "Failed to initialize factor status: " + ex.Message);
                var target = new FailurePage()
                { 
                    Heading = Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title, 
                    ErrorMessage = Properties.Resources.EnrollFactorControl_CheckEnrolledFactor_Unable_to_retrieve_the_current_enrollment_status_of_the_available_factors_Text + "\n\n" + Properties.Resources.FailurePage_Action_Text 
                };
                NavigationService.Navigate(target);
            }
        }

        /// <summary>
        /// Navigates to the no-policy page from finally on every path where the reported
        /// installation status is not capable, including after an exception.
        /// </summary>
        private async Task CheckPolicy()
        {
            bool policyInstalled = false;

            try
            {
                using (var action = new CheckPolicyIsInstalled())
                {
                    int result = await action.ExecuteAsync();
                    // The result code is checked for a bad engine signature before any
                    // installation status is looked at.
                    if (result == ErrorCode.ENGINE_BAD_SIGNATURE)
                    {
                        navigator.Navigate(new FailurePage(FailurePage.EnrollmentStatus.NoSignedEngine));
                    }
                    else if (action.InstallationStatus == PolicyInstallationStatus.capable)
                    {
                        policyInstalled = true;
                    }
                    else if (action.InstallationStatus == PolicyInstallationStatus.error)
                    {
                        Diagnostics.Log("FactorManagement", Diagnostics.Severity.FAILURE, "No policy set");
                    }
                    else if (action.InstallationStatus == PolicyInstallationStatus.unknown)
                    {
                        // X8 writes the code as eight uppercase hex digits; for example, 255
                        // becomes 000000FF.
                        Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, "Policy state not able to be found, error code: 0x" + result.ToString("X8"));
                    }
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, "Exception when checking engine policy state: " + ex.Message);
            }
            finally 
            {
                if (!policyInstalled)
                {
                    navigator.Navigate(new NoPolicy());
                }
            }
        }

        /// <summary>
        /// Hides the EULA link when telemetry is disabled or its policy cannot be read; any other
        /// exception is not caught here.
        /// </summary>
        private void EULA_Initialized(object sender, EventArgs e)
        {
            try
            {
                MfabPolicy mfabPolicy = new MfabPolicy(new RegistryAccess());
                bool telemetryEnabled = mfabPolicy.Telemetry_Enabled();

                if (!telemetryEnabled)
                {
                    EULA.Visibility = Visibility.Hidden;
                }
            }
            catch (PolicyAccessException)
            {
                EULA.Visibility = Visibility.Hidden;
                Diagnostics.Log("Telemetry", Diagnostics.Severity.DEBUG, "Telemetry Policy not set."); 
            }
        }

        private void Hyperlink_Clicked(object sender, RoutedEventArgs e)
        {
            string UtilityDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string TelemetryFile = "TelemetryEula.html";
            // Looks for the file in a folder named after the UI culture, for example de-DE under
            // the executable's directory.
            string Path = System.IO.Path.Combine(UtilityDirectory, Thread.CurrentThread.CurrentUICulture.Name, TelemetryFile);

            if (!File.Exists(Path)) 
            {
                Diagnostics.Log("Telemetry", Diagnostics.Severity.FAILURE, "Path to Eula is invalid: " + Path);
                Diagnostics.Log("Telemetry", Diagnostics.Severity.INFO, "Setting Eula to default en-us");
                // The en-us fallback path is used without checking that the file exists.
                Path = System.IO.Path.Combine(UtilityDirectory, "en-us", TelemetryFile);
            }
               
            Diagnostics.Log("Telemetry", Diagnostics.Severity.INFO, "Eula being loaded");

            // Passes the HTML path to explorer.exe from the Windows directory, which opens it with
            // the registered handler. WaitForExit then blocks this click handler until that
            // process exits.
            ProcessStartInfo explorer = new ProcessStartInfo()
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                FileName = System.IO.Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe"),
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = Path
            };
            try
            {
                using (Process P = Process.Start(explorer))
                {
                    P.WaitForExit();
                }
            }
            catch (Exception exception)
            {
                Diagnostics.Log("Telemetry file failed to load.", Diagnostics.Severity.FAILURE, exception.Message);
            }
        }
    }
}
