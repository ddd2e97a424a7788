using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using AttestationUtility;
using AuthenticateProfileEditor.Helper;
using AuthenticateProfileEditor.Model;
using AuthenticateProfileEditor.Properties;
using AuthenticateProfileEditor.ViewModel;
using ProfileEditorCommons;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The MFA policy plug-in's model beneath its WPF views: the editor's shared model singletons,
    /// TLV policy, profile XML, validation and add-on action files.
    /// </summary>
    public class AuthenticateProfileEditorTests : IDisposable
    {
        readonly string folder = TestSupport.NewFolder();
        readonly MultyFactorAuthenticationPluginModel model = MultyFactorAuthenticationPluginModel.Instance;

        public AuthenticateProfileEditorTests()
        {
            // The editor's rows, as its view model builds them from the loaded actions.
            model.MFAModel.Policies.Clear();
            foreach (ActionDefinition action in model.Policy.PolicyDefinitions.Actions)
            {
                var policy = new PolicyModel(action, true);
                policy.ActionInitialization();
                model.MFAModel.Policies.Add(policy);
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        PolicyModel Action(string name)
        {
            return model.MFAModel.Policies.Single(p => p.ActionDef.Name == name);
        }

        /// <summary>Enables the action with one factor set holding the given factors.</summary>
        FactorModel[] Enable(string action, params string[] factors)
        {
            PolicyModel policy = Action(action);
            policy.IsEnabled = true;
            var set = new FactorSetViewModel(policy.FactorsCustomRelation, model.Policy.PolicyDefinitions.Factors);
            policy.FactorsCustomRelation.Add(set);
            foreach (string factor in factors)
            {
                FactorDefinition definition = model.Policy.PolicyDefinitions.Factors.Single(f => f.Name == factor);
                policy.Factors.Add(new FactorModel(definition));
                set.FactorsSet.Single(p => p.FactorDefinition == definition).IsEnable = true;
            }
            return policy.Factors.ToArray();
        }

        string Invalid()
        {
            return Assert.Throws<InvalidProfileException>(() => model.MFAModel.Validate()).Message;
        }

        /// <summary>
        /// Each enabled action's prerequisites, then its own checks. The factors' checks (the PIN
        /// rules) are not reached under Mono: FactorModel.Validate also checks smart-card OIDs with a
        /// WPF ValidationRule, so Mono cannot compile it (PresentationFramework is missing).
        /// </summary>
        [Fact]
        public void Validate_ChecksPrerequisitesThenEachAction()
        {
            Assert.Equal(Resources.Error_NoPolicyInstance, Invalid());

            // VPN login needs OS login (And); walk-away lock needs OS or VPN login (Or).
            Enable("VPNLogin", "FaceEngine");
            Assert.Equal(string.Format(Resources.Error_Missing_Prerequisite, "VPN Login", "OS Login"), Invalid());
            Action("VPNLogin").IsEnabled = false;
            Enable("WalkAwayLock", "SecureBT");
            Assert.Equal(string.Format(Resources.Error_Missing_Prerequisite, "Walk Away Lock", "OS Login or VPN Login"), Invalid());

            Action("OSLogin").IsEnabled = true;
            Assert.Equal(string.Format(Resources.Error_NoFactorsForPolicyInstance, "OS Login"), Invalid());
            Enable("OSLogin", "PtdFactor", "PtdFactor");
            Assert.Equal(string.Format(Resources.Error_DuplicateFactorForPolicyInstance, "OS Login"), Invalid());

            // The settings dialog's combinations: a second one with the same factors is refused.
            PolicyModel osLogin = Action("OSLogin");
            osLogin.Factors.RemoveAt(1);
            var again = new FactorSetViewModel(osLogin.FactorsCustomRelation, model.Policy.PolicyDefinitions.Factors);
            again.FactorsSet.Single(p => p.FactorDefinition.Name == "PtdFactor").IsEnable = true;
            osLogin.FactorsCustomRelation.Add(again);
            Assert.Equal(string.Format(Resources.Error_CustomConditionNotValid, "OS Login"), Invalid());
        }

        /// <summary>
        /// The profile as GetProfile writes it: the editor's model turned into the policy
        /// (TranslateToMfaPolicy), the host sections, the signed TLV and the admin certificate.
        /// GetProfile signs through ncrypt.dll, which Mono lacks, so 001's signer writes the same layout.
        /// </summary>
        internal static XmlDocument WriteProfile(string folder, X509Certificate2 cert)
        {
            MultyFactorAuthenticationPluginModel model = MultyFactorAuthenticationPluginModel.Instance;
            typeof(MultyFactorAuthenticationPluginModel).GetMethod("TranslateToMfaPolicy", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, null);
            var profile = new MFAProfileModel();
            MFAPolicyNode node = profile.Management.ManagedElement.MFAPolicy;
            node.HostPolicy.HostPolicySchema.Sections.Single(s => s.Name == "Telemetry").Settings[0].Value = model.Telemetry ? "2" : "1";
            node.FWPolicy.CompiledPolicy.Policy = Convert.ToBase64String(PolicyCompiler.SignPolicy.GetSignedPolicy(TLVPolicy.ToTLV(model.Policy), cert));
            node.FWPolicy.AdministrativeCertificate.Certificate = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, "cert.p7b")));
            node.FWPolicy.AdministrativeCertificate.thumbprint = BraneVio.Models.SignPolicy.GetHexToBase64(cert.Thumbprint);
            typeof(MultyFactorAuthenticationPluginModel).GetMethod("GetHostSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, new object[] { node.HostPolicy });
            return Utils.Serialize(profile.Management);
        }

        [Fact]
        public void Profile_RoundTripsThroughTlvAndXml_AndAttestationToolReadsIt()
        {
            X509Certificate2 cert = TestSupport.MakeCertificate(folder);
            FactorModel pin = Enable("OSLogin", "PtdFactor", "SecureBT")[0];
            pin.PinMinLength.Value = "6";
            pin.PinMinUnique.Value = "3";
            Enable("WalkAwayLock", "SoftBT");
            Action("WalkAwayLock").actionParams.WALTimeTolerance = "7";
            model.Telemetry = true;
            model.MFAModel.Version = 1234567;
            // VPN Login has certificate management on; 600 minutes is past a 16-bit count of seconds.
            Action("VPNLogin").certParams.AuthenticateCacheTimeValue = 600;
            XmlDocument profile = WriteProfile(folder, cert);
            string file = Path.Combine(folder, "profile.xml");
            profile.Save(file);

            Assert.Equal("b4efb937-7caf-4b51-bc30-2224c5790f11", profile.DocumentElement["ManagedElement"].GetAttribute("component-id"));
            Assert.Equal("2", profile.SelectSingleNode("//Section[@Name='OSLogin']/Setting[@Name='Enabled']/@Value").Value);
            Assert.Equal("1", profile.SelectSingleNode("//Section[@Name='VPNLogin']/Setting[@Name='Enabled']/@Value").Value);

            // 001's Verify-Response /PolicyFile reads the admin key hash, the policy and its version (tag 31618).
            byte[] policy = AttestationCommandHelper.ConvertSpolToPolicy(AttestationCommandHelper.GetSPolFromXmlPolicy(file));
            Assert.Equal(TLVPolicy.ToTLV(model.Policy), policy);
            Assert.Equal(1234567u, AttestationCommandHelper.GetPolicyVersionFromPolicy(policy));
            Assert.Equal(600, TLVPolicy.FromTLV(policy).PolicyDefinitions.Actions.Single(a => a.Name == "VPNLogin").certParams.AuthenticateCacheTimeValue);
            var key = new TlvDictionary();
            key.AddToDictionary(31520, ((RSA)cert.PublicKey.Key).ExportParameters(false).Modulus);
            key.AddToDictionary(31521, new byte[] { 0, 1, 0, 1 });
            Assert.Equal(SHA256.Create().ComputeHash(key.Dictionary), AttestationCommandHelper.GetPubKeyHashFromCertData(AttestationCommandHelper.GetAdminCertFromXmlPolicy(file)));

            // Read back into a cleared editor. Taking the signer as SigningCertificate builds its P7B
            // through X509Certificate2Collection.Export(Pkcs7), which Mono lacks, so the thumbprint
            // here names no certificate and the profile loads without one.
            profile.SelectSingleNode("//AdministrativeCertificate/@thumbprint").Value = Convert.ToBase64String(new byte[20]);
            model.Telemetry = false;
            foreach (PolicyModel p in model.MFAModel.Policies)
            {
                p.IsEnabled = false;
                p.Factors.Clear();
            }
            Assert.Empty(model.SetProfile(profile));

            Assert.True(model.Telemetry);
            Assert.Equal(1234567, model.Policy.PolicyVersion);
            Assert.Equal(new[] { "OSLogin", "WalkAwayLock" }, model.MFAModel.ActivePolicies.Select(p => p.ActionDef.Name));
            Assert.Equal(new[] { "PtdFactor", "SecureBT" }, Action("OSLogin").Factors.Select(f => f.FactorDef.Name));
            Assert.Equal(new[] { "SoftBT" }, Action("WalkAwayLock").Factors.Select(f => f.FactorDef.Name));
            FactorModel readPin = Action("OSLogin").Factors[0];
            Assert.Equal(6, readPin.PinMinLengthValue);
            Assert.Equal(3, readPin.PinMinUniqueValue);
            Assert.Equal("7", Action("WalkAwayLock").actionParams.WALTimeTolerance);
        }

        [Fact]
        public void HelpAndLicensePages_AreExtractedWhereInitLooksForThem()
        {
            BraneVio.Utils.ExtractHelpFiles(folder, typeof(MultyFactorAuthenticationPlugin).Assembly);
            Assert.Contains("Multi-Factor Authentication", File.ReadAllText(Path.Combine(folder, "default.htm")));
            Assert.True(File.Exists(Path.Combine(folder, "TelemetryEula.htm")));
        }

        [Fact]
        public void LoadActions_MergesAddOnActionsAndReportsClashes()
        {
            string pluginFolder = Path.GetDirectoryName(typeof(MultyFactorAuthenticationPluginModel).Assembly.Location);
            string addOns = Path.Combine(pluginFolder, "addon-test");
            Directory.CreateDirectory(addOns);
            File.WriteAllText(Path.Combine(addOns, "disk-actions.config"),
                "<signed><configuration><actions>" +
                "<action Name=\"DiskUnlock\" Id=\"1.2.840.113741.5.6.7.8\" DisplayName=\"Disk Unlock\"><Prerequisites Condition=\"And\"><Actions><Action>OSLogin</Action></Actions></Prerequisites></action>" +
                "<action Name=\"OSLogin\" Id=\"1.2.840.113741.5.6.7.1\" DisplayName=\"Another OS Login\" />" +
                "</actions></configuration></signed>");
            File.WriteAllText(Path.Combine(addOns, "empty-actions.config"), "<configuration />");
            // Another reader holds the file open for reading only, as in a folder the user cannot write to.
            try
            {
                using (new FileStream(Path.Combine(addOns, "disk-actions.config"), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    model.ActionErrors.Clear();
                    model.LoadActions();
                }
            }
            finally
            {
                Directory.Delete(addOns, true);
            }

            ActionDefinition disk = model.Policy.PolicyDefinitions.Actions.Single(a => a.Name == "DiskUnlock");
            Assert.Equal("Disk Unlock", disk.DisplayName);
            Assert.Equal(ActionCondition.And, disk.Prerequisites.Condition);
            Assert.Equal("OS Login", model.Policy.PolicyDefinitions.Actions.Single(a => a.Name == "OSLogin").DisplayName);
            Assert.Contains(model.ActionErrors, e => e.Key == "empty-actions.config" && e.Value == Resources.ActionsParsingError);
            Assert.Contains(model.ActionErrors, e => e.Key == "Another OS Login");
            model.Policy.PolicyDefinitions.Actions.Remove(disk);
        }
    }
}
