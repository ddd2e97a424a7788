using System;
using System.Linq;
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Actions;
using MfaFactorManagement.Policy;
using MfaFactorManagement.Properties;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    // The factor-management app's screens need WPF; these tests run the plain logic beneath them.
    public class MfaFactorManagementTests : IDisposable
    {
        const string PolicyRoot = @"SOFTWARE\Policies\Intel\JalviNia";   // the exe's AssemblyRegPolicyRoot
        const string ClientRoot = @"SOFTWARE\Intel\JalviNia\Client";     // its AssemblyRegClientRoot
        const string Action = "scratch009";

        static void SetPolicy(string root, string key, string type, string value)
        {
            using (RegistryKey policy = Registry.LocalMachine.CreateSubKey(root + "\\" + key))
            {
                policy.SetValue("Type", type);
                policy.SetValue("Value", value);
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(PolicyRoot + "\\" + Action, false);
            Registry.LocalMachine.DeleteSubKeyTree(ClientRoot + "\\Policy Type", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Intel\JalviNia\SmartCardTasks\" + Action, false);
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Intel\Intel IPT with PKI", true)?.DeleteValue("CardDeleteTime", false);
        }

        // Home page and intro: the factor requirements and the policy type come from the MFA policy in the registry.
        [Fact]
        public void PolicyRequirementsAreReadFromTheRegistry()
        {
            var policy = new MfabPolicy(new RegistryAccess());
            SetPolicy(PolicyRoot, Action + "\\InsideNetwork_Face", "STORAGE_TYPE_INT", "1");
            SetPolicy(PolicyRoot, Action + "\\OutsideNetwork_Face", "STORAGE_TYPE_INT", "2");
            SetPolicy(PolicyRoot, Action + "\\InsideNetwork_SoftBT", "STORAGE_TYPE_INT", "0");
            SetPolicy(PolicyRoot, Action + "\\InsideNetwork_SecureBT", "STORAGE_TYPE_BOOL", "True");
            Assert.Equal(MfabPolicy.FactorRequirement.Required, policy.FactorPolicy(Action, MfabPolicy.NetworkLocation.InsideNetwork, "Face"));
            Assert.Equal(MfabPolicy.FactorRequirement.Optional, policy.FactorPolicy(Action, MfabPolicy.NetworkLocation.OutsideNetwork, "Face"));
            Assert.Equal(MfabPolicy.FactorRequirement.NotRequired, policy.FactorPolicy(Action, MfabPolicy.NetworkLocation.InsideNetwork, "SoftBT"));
            // a value of the wrong storage type, or no value, is not required
            Assert.Equal(MfabPolicy.FactorRequirement.NotRequired, policy.FactorPolicy(Action, MfabPolicy.NetworkLocation.InsideNetwork, "SecureBT"));
            Assert.False(policy.IsFactorPolicyInNetworkLocation(Action, MfabPolicy.NetworkLocation.OutsideNetwork, "PtdFactor_Decl"));
            Assert.True(policy.IsFactorPolicyInNetworkLocation(Action, MfabPolicy.NetworkLocation.OutsideNetwork, "Face"));

            Assert.False(policy.ActionUsesSeparateAmtFactors(Action));
            SetPolicy(PolicyRoot, Action + "\\UseExternalProfile", "STORAGE_TYPE_BOOL", "true");
            Assert.False(policy.ActionUsesSeparateAmtFactors(Action));     // only "True" and "False" are booleans
            SetPolicy(PolicyRoot, Action + "\\UseExternalProfile", "STORAGE_TYPE_BOOL", "True");
            Assert.True(policy.ActionUsesSeparateAmtFactors(Action));

            // the policy type is read under the client root; only 2 marks a profile editor policy
            Assert.False(policy.IsProfileEditorPolicy());
            SetPolicy(ClientRoot, "Policy Type\\Type", "STORAGE_TYPE_INT", "2");
            Assert.True(policy.IsProfileEditorPolicy());
            SetPolicy(ClientRoot, "Policy Type\\Type", "STORAGE_TYPE_INT", "two");
            Assert.Throws<PolicyAccessException>(() => new RegistryAccess().GetIntValue("Policy Type\\Type", true));
        }

        // Home page: an action's smart-card certificate state, as SmartCardTasks (012) leaves it in the registry.
        [Fact]
        public void ActionCertificateStatusFollowsTheSmartCardValues()
        {
            var none = new ActionCertificateStatus(Action);
            Assert.False(none.CertificateExists());
            Assert.True(none.IsCertificateExpired());
            Assert.False(none.IsCertificateRevoked());

            long created = DateTime.Now.AddDays(-1).ToFileTime();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Intel\JalviNia\SmartCardTasks\" + Action))
            {
                key.SetValue("Thumbprint", "0A1B2C");
                key.SetValue("ExpirationDate", DateTime.Now.AddDays(30).ToFileTime(), RegistryValueKind.QWord);
                key.SetValue("KeyCreateTime", created, RegistryValueKind.QWord);
            }
            var valid = new ActionCertificateStatus(Action);
            Assert.True(valid.CertificateExists());
            Assert.False(valid.IsCertificateExpired());
            Assert.False(valid.IsCertificateRevoked());

            // the card was removed after the key was made: the certificate counts as revoked
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Intel\Intel IPT with PKI").SetValue("CardDeleteTime", created + 1, RegistryValueKind.QWord);
            Assert.True(new ActionCertificateStatus(Action).IsCertificateRevoked());
        }

        // Failure pages and the PIN pad's error panel: the adapter's codes get their texts.
        [Fact]
        public void ErrorCodesGiveTheirTexts()
        {
            Assert.Equal("The MFA engine is not available.", ErrorCodes.LocalizedMessage(ErrorCode.ENGINE_NOT_AVAILABLE));
            Assert.Equal(Resources.FailurePage_ErrorCode_An_internal_error_occurred_Text, ErrorCodes.LocalizedMessage(ErrorCode.FAIL));
            Assert.Equal(Resources.FailurePage_ErrorCode_Unenrollment_failed_Text + "\n\n" + Resources.FailurePage_TryAgainButton_Content, ErrorCodes.LocalizedMessage(ErrorCode.UNENROLL_FAILED));
            Assert.Equal(Resources.Error_PinPolicyFailure, ErrorCodes.LocalizedMessage(ErrorCode.APPLET_ERR_PIN_POLICY_FAILURE));
            Assert.Equal("An unexpected error occurred.", ErrorCodes.LocalizedMessage(SuccessCode.OK));
            Assert.True(ErrorCodes.IsKnownPTDError(ErrorCode.APPLET_ERR_THROTTLED));
            Assert.False(ErrorCodes.IsKnownPTDError(ErrorCode.PTD_ERROR));
        }

        // The unsupported-factor page has texts for every factor, the physical smart card included.
        [Fact]
        public void EveryFactorHasItsNotSupportedTexts()
        {
            foreach (Factors factor in Enum.GetValues(typeof(Factors)))
            {
                var page = new FactorNotSupportedViewModel(factor);
                Assert.NotEmpty(page.PageTitleText + page.ErrorTitleText + page.ErrorDetailText + page.ErrorActionText);
            }
            Assert.Equal(Resources.PhysicalSmartcardEnrollment_PageTitle, new FactorNotSupportedViewModel(Factors.PhysicalSmartcard).PageTitleText);
        }

        // Bluetooth enrollment: an Android phone is looked for among the classic devices that are not Apple's.
        [Fact]
        public void AndroidSearchKeepsClassicNonAppleDevices()
        {
            Func<BluetoothDeviceType, BluetoothDeviceVendor, string, BluetoothDevice> device = (type, vendor, name) =>
                new BluetoothDevice { device_type = type, device_vendor = vendor, name = name, mac_address = new byte[6] };
            var found = new BluetoothEnrollmentModel { PhoneType = BluetoothEnrollmentModel.DeviceType.Android }.FilterDevices(new[]
            {
                device(BluetoothDeviceType.Normal, BluetoothDeviceVendor.NonApple, "phone"),
                device(BluetoothDeviceType.LowEnergy, BluetoothDeviceVendor.NonApple, "watch"),
                device(BluetoothDeviceType.Normal, BluetoothDeviceVendor.Apple, "iPhone"),
                device(BluetoothDeviceType.Normal, BluetoothDeviceVendor.Unknown, "car"),
            });
            Assert.Equal(new[] { "phone", "car" }, found.Select(d => d.name));
        }

        // Help and the licence link: the files are beside the exe where ShowHelp and the EULA links look.
        [Fact]
        public void HelpAndLicenceShipBesideTheExe()
        {
            string folder = System.IO.Path.GetDirectoryName(typeof(ShowHelp).Assembly.Location);
            byte[] help = System.IO.File.ReadAllBytes(System.IO.Path.Combine(folder, "en-US", "JalviNia_Help.chm"));
            Assert.Equal("ITSF", System.Text.Encoding.ASCII.GetString(help, 0, 4));
            Assert.Contains("<h1>Telemetry</h1>", System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "en-us", "TelemetryEula.html")));
        }
    }
}
