/*
 * Factor status page. When it loads, it checks that a policy is installed, clears cached
 * enrollment data, builds one status control per factor and one per enabled, shown action, and
 * then reveals the main grid. A 200 ms timer shows the loading indicator only if loading takes
 * longer than that. Each secure/soft factor pair is cut down to one entry before any controls are
 * built. Failures lead to the no-policy page or a failure page, through either the Navigator or
 * the page's NavigationService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Intro;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Policy;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement
{
    /// <summary>
    /// Interaction logic for FactorStatus.xaml
    /// </summary>
    public partial class FactorStatus : Page
    {
        private Navigator navigator;
        /// <summary>
        /// Returns DiscoveryApi.GetInstance() on every access rather than storing it.
        /// </summary>
        private DiscoveryApi DiscoveryApi => DiscoveryApi.GetInstance();
        private readonly DispatcherTimer timer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(200)};

        public FactorStatus()
        {

            this.InitializeFactorStatus();
        }

        private void InitializeFactorStatus()
        {
            navigator = new Navigator();

            // Starting the timer before InitializeComponent is fine: ticks run later on the
            // dispatcher, by which time PageLoading exists.
            timer.Start();
            // One-shot: the handler stops the timer on its first tick. For example, a 150 ms load
            // stops the timer before it fires, so the indicator never shows. An 800 ms load shows
            // it from about 200 ms until the Loaded handler hides it.
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                this.PageLoading.Visibility = Visibility.Visible;
            };

            InitializeComponent();
            // Kept hidden so that partly built lists are never seen.
            MainGrid.Visibility = Visibility.Hidden;

            // WPF can raise Loaded again each time the page is shown, so the lists are cleared and
            // rebuilt on every load. The steps run strictly in order: policy check, cache clear,
            // factors, then actions.
            this.Loaded += async (a, b) =>
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "Loading Factor Status Page.");
                await CheckPolicy();
                // Runs before AddFactorList, so the factor controls built next start from the
                // cleared data.
                DiscoveryApi.ClearFactorEnrollmentData();
                await AddFactorList();
                await AddActionList();

                Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "Factor Status Page has been loaded.");
                if (timer.IsEnabled)
                {
                    timer.Stop();
                }
                this.PageLoading.Visibility = Visibility.Hidden;
                MainGrid.Visibility = Visibility.Visible;

            };
        }

        /// <summary>
        /// Only the Loaded installation status counts as a policy being present. NotLoaded,
        /// Undetermined and any exception leave install_status false, and the finally block then
        /// navigates to the no-policy page.
        /// </summary>
        private async Task CheckPolicy()
        {
            bool install_status = false;

            try
            {
                // The using block disposes the adapter when the check ends, including on return
                // and on exceptions.
                using (GALDEZO.MFA.Adapter.CheckPolicyIsInstalled CheckPolicy = new GALDEZO.MFA.Adapter.CheckPolicyIsInstalled())
                {
                    int result = await CheckPolicy.ExecuteAsync();

                    if (result == GALDEZO.MFA.Adapter.ErrorCode.ENGINE_BAD_SIGNATURE)
                    {
                        this.navigator.Navigate(new FailurePage(FailurePage.EnrollmentStatus.NoSignedEngine));
                        return;
                    }

                    if (CheckPolicy.InstallationStatus == GALDEZO.MFA.Adapter.PolicyInstallationStatus.Loaded)
                    {
                        install_status = true;
                    }
                    else if (CheckPolicy.InstallationStatus == GALDEZO.MFA.Adapter.PolicyInstallationStatus.NotLoaded)
                    {
                        Diagnostics.Log("FactorManagement", Diagnostics.Severity.FAILURE, "No policy set");
                    }
                    else if (CheckPolicy.InstallationStatus == GALDEZO.MFA.Adapter.PolicyInstallationStatus.Undetermined)
                    {
                        // X8 writes the result as eight hex digits; for example, 255 becomes
                        // 0x000000FF.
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
                if (!install_status)
                    this.navigator.Navigate(new NoPolicy());
            }
        }

        /// <summary>
        /// The control joins ActionList before SetAction is awaited, so it is already in the visual
        /// tree while its action data loads.
        /// </summary>
        private async Task CreateActionControl(Model.Actions.AAction action)
        {
            ActionStatusControl actionControl = new ActionStatusControl();
            ActionList.Children.Add(actionControl);
            await actionControl.SetAction(action);
        }

        private async Task AddActionList()
        {
            try
            {
                // Actions come from the policy. Only actions that are both enabled and shown get a
                // control, in list order.
                List<Model.Actions.AAction> Actions = DiscoveryApi.ActionsFromPolicy();
                ActionList.Children.Clear();
                foreach (Model.Actions.AAction action in Actions)
                {
                    if (action.Enabled && action.Shown) // check if the Action is enabled and shown
                    {
                        await CreateActionControl(action);
                    }
                }
            }
            catch (PolicyAccessException policyAccessException)
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, policyAccessException.Message);
                // Policy read failure: this page offers WhatIsMfa as the return page, unlike the
                // generic failure page below.
                FailurePage noLoginFactor = new FailurePage(FailurePage.EnrollmentStatus.Hidden)
                {
                    ReturnHomePage = new WhatIsMfa(),
                    Heading = MfaFactorManagement.Properties.Resources.NoPolicy_Heading,
                    Description = MfaFactorManagement.Properties.Resources.LoginFactorControl_GetOsAuthStatus_Getting_policy_from_registry_failed_Text,
                    ErrorMessage = MfaFactorManagement.Properties.Resources.LoginFactorControl_GetOsAuthStatus_Policy_not_available_Text
                };
                this.NavigationService.Navigate(noLoginFactor);
            }
            catch (Exception ex)
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.CRITICAL, ex.Message);
                FailurePage noLoginFactor = new FailurePage
                {
                    Heading = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title,
                    Description = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_There_was_an_internal_system_error_Text,
                    ErrorMessage = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_The_MFA_engine_is_not_available_Text + "\n\n" + MfaFactorManagement.Properties.Resources.FailurePage_Action_Text
                };
                this.NavigationService.Navigate(noLoginFactor);
            }
        }

        /// <summary>
        /// Keeps only one factor of a secure/soft pair in the list. If the secure factor is
        /// supported and the soft one is not enrolled, the soft one is removed. Otherwise the
        /// secure one is removed if the soft one is supported; if not, the soft one is removed.
        /// Example: secure supported, soft enrolled and supported gives secure removed. Neither
        /// supported gives soft removed and secure kept.
        /// </summary>
        private async Task removeDuplicateFactors(List<AFactor> factors, string secureFactorName, string softFactorName)
        {
            var secureFactor = this.DiscoveryApi.GetFactor(secureFactorName);
            var softFactor = this.DiscoveryApi.GetFactor(softFactorName);

            // If either of them did not get created the factor should not be present in this Factor Management.
            if (secureFactor == null || softFactor == null)
                return;
            
            var secureFactorEnabled = secureFactor.IsFactorSupported();
            // Enrollment is queried only when the secure factor is supported.
            if (secureFactorEnabled)
                secureFactorEnabled = !await softFactor.IsFactorEnrolled();

            // List.Remove returns false instead of throwing when the item is absent, so a factor
            // missing from the list does no harm.
            if (secureFactorEnabled)
                factors.Remove(softFactor);
            else if (softFactor.IsFactorSupported())
                factors.Remove(secureFactor);
            else
                factors.Remove(softFactor);
        }

        private async Task AddFactorList()
        {
            try
            {
                FactorList.Children.Clear();
                var factors = DiscoveryApi.GetInstance().FactorsFromPolicy();

                // Both pairs are reduced before any control is built, so removed factors never get
                // one.
                await removeDuplicateFactors(factors, BluetoothFactor.SecureEngineName, BluetoothFactor.SoftEngineName);
                await removeDuplicateFactors(factors, "SecureFP", "SoftFP");

                foreach (AFactor factor in factors)
                {
                    var ctrl = new FactorStatusControl();
                    // Each control is initialized before it is added, so the list gains only ready
                    // controls, one at a time in policy order.
                    await ctrl.Initialize(factor);
                    FactorList.Children.Add(ctrl);
                }
            }
            catch (PolicyAccessException policyAccessException)
            {
                Diagnostics.Log("FactorStatus", Diagnostics.Severity.FAILURE,
                    "Could not retrieve policy needed to show factor status: " + policyAccessException.Message);
                this.NavigationService.Navigate(new NoPolicy());
            }
            catch (EngineError ex)
            {
                // An engine error carries a code, which is passed to the failure page along with
                // WhatIsMfa as its return page.
                Diagnostics.Log("FactorStatus", Diagnostics.Severity.FAILURE,
                    "Failed to initialize factor status: " + ex.Message);

                FailurePage noLoginFactor = new FailurePage(FailurePage.EnrollmentStatus.Hidden)
                {
                    ReturnHomePage = new WhatIsMfa(),
                    Heading = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title,
                    ErrorMessage = MfaFactorManagement.Properties.Resources.EnrollFactorControl_CheckEnrolledFactor_Unable_to_retrieve_the_current_enrollment_status_of_the_available_factors_Text + "\n\n" +
                                   MfaFactorManagement.Properties.Resources.FailurePage_Action_Text,
                    ErrorCode = ex.ErrorCode
                };
                this.NavigationService.Navigate(noLoginFactor);
            }
            catch (Exception ex)
            {
                // Any other exception shows the same message, but without an error code or return
                // page.
                Diagnostics.Log("FactorStatus", Diagnostics.Severity.FAILURE,
                    "Failed to initialize factor status: " + ex.Message);
                FailurePage noLoginFactor = new FailurePage
                {
                    Heading = MfaFactorManagement.Properties.Resources.FailurePage_ErrorCode_JalviNia_Engine_Error_Title,
                    ErrorMessage = MfaFactorManagement.Properties.Resources.EnrollFactorControl_CheckEnrolledFactor_Unable_to_retrieve_the_current_enrollment_status_of_the_available_factors_Text + "\n\n" +
                                   MfaFactorManagement.Properties.Resources.FailurePage_Action_Text
                };
                this.NavigationService.Navigate(noLoginFactor);
            }
        }
    }
}
