using System;
using System.IO;
using System.Linq;
using System.Xml;
using AuthenticateProfileEditor.Model;
using ProfileEditorDLL.Models;
using Xunit;

namespace Security.Tests
{
    public class ProfileEditorTests : IDisposable
    {
        readonly string folder = TestSupport.NewFolder();
        // RecentFiles keeps its list in the user's Documents folder ($HOME under Mono); the tests put it back.
        static readonly string RecentFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/RecentFile.xml";
        readonly byte[] savedRecentFiles = File.Exists(RecentFilesPath) ? File.ReadAllBytes(RecentFilesPath) : null;

        public void Dispose()
        {
            if (savedRecentFiles != null)
            {
                File.WriteAllBytes(RecentFilesPath, savedRecentFiles);
            }
            else
            {
                File.Delete(RecentFilesPath);
            }
            Directory.Delete(folder, true);
        }

        string NewFile(string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "<Profile />");
            return path;
        }

        static XmlDocument Xml(string text)
        {
            var doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        [Fact]
        public void RecentFilesKeepTheLast15NewestFirstAndReadBack()
        {
            var recent = new RecentFiles();
            for (int i = 0; i < 17; i++)
            {
                recent.AddFile(NewFile(i + ".xml"));
            }
            recent.AddFile(Path.Combine(folder, "gone.xml"));    // a file that no longer exists is not added
            recent.AddFile(Path.Combine(folder, "3.xml"));       // a listed file moves to the top, once
            Assert.Equal(new[] { "3.xml", "16.xml" }, recent.RecentFilesList.Take(2).Select(f => f.FileName));
            Assert.Equal(15, recent.RecentFilesList.Count);     // 0.xml and 1.xml fell off the end

            Assert.True(recent.RemoveFile(Path.Combine(folder, "16.xml")));
            Assert.False(recent.RemoveFile(Path.Combine(folder, "0.xml")));

            var readBack = new RecentFiles();
            readBack.Load();
            Assert.Equal(recent.RecentFilesList.Select(f => f.FilePath), readBack.RecentFilesList.Select(f => f.FilePath));
            Assert.Equal(14, readBack.RecentFilesList.Count);
        }

        [Fact]
        public void ProfileReadsTheComponentIdOfTheFirstManagedElement()
        {
            var profile = new Profile(Xml("<Profile><Policy><ManagedElement component-id='\"b4efb937-7caf-4b51-bc30-2224c5790f11\"' /></Policy>" +
                                          "<ManagedElement component-id='00000000-0000-0000-0000-000000000001' /></Profile>"));
            Assert.Equal(new Guid("b4efb937-7caf-4b51-bc30-2224c5790f11"), profile.Solution);
        }

        [Fact]
        public void ProfileWithoutAManagedElementOrAGuidIsRejected()
        {
            Assert.Equal("Invalid Profile!", Assert.Throws<Exception>(() => new Profile(Xml("<Profile><Policy /></Profile>"))).Message);
            Assert.Throws<FormatException>(() => new Profile(Xml("<Profile><ManagedElement component-id='MFA' /></Profile>")));
        }

        /// <summary>
        /// MainViewModel.OpenProfile's calls, then PluginEditorViewModel.EditProfile's (which it reaches
        /// through PluginButtonViewModel.OpenProfile): parse, remember, hand the profile to the plug-in.
        /// The plug-in and the editor's view models hold WPF views, so Mono takes the plug-in's model,
        /// where its SetProfile ends.
        /// </summary>
        [Fact]
        public void AProfileThePluginWroteOpensThroughTheEditorsCalls()
        {
            // The profile as the plug-in's GetProfile writes it (see AuthenticateProfileEditorTests.WriteProfile).
            var model = MultyFactorAuthenticationPluginModel.Instance;
            model.MFAModel.Version = 4321;
            model.Telemetry = true;
            XmlDocument written = AuthenticateProfileEditorTests.WriteProfile(folder, TestSupport.MakeCertificate(folder));
            // A thumbprint of no certificate: taking the signer builds a P7B, which Mono cannot export.
            written.SelectSingleNode("//AdministrativeCertificate/@thumbprint").Value = Convert.ToBase64String(new byte[20]);
            string file = Path.Combine(folder, "profile.xml");
            written.Save(file);
            model.Policy.PolicyVersion = 0;
            model.Telemetry = false;

            var xmlDoc = new XmlDocument();
            xmlDoc.Load(file);
            var profile = new Profile(xmlDoc);
            Assert.Equal(model.Solution.PluginGuid, profile.Solution);    // LoadPlugin keeps this plug-in
            var recent = new RecentFiles();
            recent.AddFile(file);
            Assert.Equal(file, recent.RecentFilesList[0].FilePath);
            Assert.Empty(model.SetProfile(profile.ProfileXml));
            Assert.Equal(4321, model.Policy.PolicyVersion);
            Assert.True(model.Telemetry);
        }
    }
}
