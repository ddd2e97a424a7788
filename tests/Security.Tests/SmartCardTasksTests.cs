using System;
using System.IO;
using Intel.SBA.Security.Authenticode;
using Microsoft.Win32;
using SmartCardTasks;
using Xunit;

/// <summary>
/// The smart-card calls on registry data made here (Mono keeps its own registry). Each test uses
/// action names of its own and removes what it wrote.
/// </summary>
public class SmartCardTasksTests : IDisposable
{
    const string ActionsKey = @"SOFTWARE\Intel\JalviNia\SmartCardTasks";
    const string PolicyKey = @"SOFTWARE\Policies\Intel\Intel IPT with PKI";
    const string PolicyActionsKey = @"SOFTWARE\Intel\JalviNia\Engine\DataMirror\Actions";
    // Mono keeps key names in lower case, so the names are given that way.
    readonly string old = "old-" + Guid.NewGuid().ToString("N"), kept = "kept-" + Guid.NewGuid().ToString("N"),
        dropped = "dropped-" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// FILETIME of one day ago, in 100-ns ticks. Key times one tick either side of it fall on
    /// either side of the card removal.
    /// </summary>
    readonly long cardDeleteTime = DateTime.Now.AddDays(-1).ToFileTime();

    /// <summary>
    /// Tests create only some of these keys. Passing false lets missing keys and values pass
    /// without throwing.
    /// </summary>
    public void Dispose()
    {
        foreach (string action in new[] { old, kept, dropped })
        {
            Registry.CurrentUser.DeleteSubKeyTree(ActionsKey + "\\" + action, false);
            Registry.LocalMachine.DeleteSubKeyTree(PolicyActionsKey + "\\" + action, false);
        }
        // The policy key may not exist at all, so it is opened conditionally.
        Registry.LocalMachine.OpenSubKey(PolicyKey, true)?.DeleteValue("CardDeleteTime", false);
    }

    /// <summary>
    /// CreateSubKey opens an existing key as well, so a second call for the same name adds to the
    /// first. A null time leaves KeyCreateTime absent.
    /// </summary>
    RegistryKey Action(string name, long? keyCreateTime)
    {
        RegistryKey key = Registry.CurrentUser.CreateSubKey(ActionsKey + "\\" + name);
        if (keyCreateTime != null)
        {
            // QWord keeps the full 64-bit FILETIME.
            key.SetValue("KeyCreateTime", keyCreateTime.Value, RegistryValueKind.QWord);
        }
        return key;
    }

    static bool Exists(string action)
    {
        return Registry.CurrentUser.OpenSubKey(ActionsKey + "\\" + action) != null;
    }

    [Fact]
    public void CardReaderCreationAndDeletion_StopAtTheTrustCheckWithoutTouchingAnyReader()
    {
        // The virtual-reader library beside the assembly is the unsigned stand-in (libMyIDJalviNia.so),
        // so no signed MyIDJalviNia.dll is there to trust.
        Assert.False(Authenticode.VerifyFileTrust(AppDomain.CurrentDomain.BaseDirectory + "MyIDJalviNia.dll"));

        // Both calls fail at the trust check, and the rest of this test shows that no reader was
        // made and no policy value written.
        Assert.Equal(Status.FAIL, Calls.CreateCardReader());
        Assert.Equal(Status.FAIL, Calls.DeleteCardReader());

        IntPtr context;
        uint length = 0;
        // Zero is success for SCardEstablishContext.
        Assert.Equal(0u, Calls.SCardEstablishContext(IntPtr.Zero, 0, 0, out context));
        Assert.Equal(0x8010002Eu, Calls.SCardListReaders(context, null, null, ref length)); // no readers
        Calls.SCardReleaseContext(context);
        // The policy key may be absent, hence the conditional reads.
        RegistryKey policy = Registry.LocalMachine.OpenSubKey(PolicyKey);
        Assert.Null(policy?.GetValue("CardReaderDeviceInstanceId"));
        Assert.Null(policy?.GetValue("CardDeleteTime"));
    }

    [Fact]
    public void PrepareCertEnroll_NeedsAnActionOrTemplate_AndActionNoneSkipsTheProvider()
    {
        // A null action and an empty template both count as unset.
        string action = null, template = "", error;
        Assert.False(Calls.PrepareCertEnroll(ref action, ref template, out error));
        // Error texts are compared character for character, so any change to their wording breaks
        // these asserts.
        Assert.Equal("Error - action (-a) or template (-t) must be set", error);

        action = "none";
        template = "User";
        // With "none" the call succeeds, leaves both refs as given and reports no error.
        Assert.True(Calls.PrepareCertEnroll(ref action, ref template, out error));
        Assert.Equal("none", action);
        Assert.Equal("User", template);
        Assert.Null(error);

        int requestId;
        DateTime expirationDate;
        Assert.False(Calls.EnrollCertificate("none", null, null, false, null, out requestId, out expirationDate, out error));
        Assert.Equal("Template name most be set or find by policy", error);
        // A failed enrolment reports -1 as the request id.
        Assert.Equal(-1, requestId);
    }

    [Fact]
    public void Upgrade_MovesTheOldUserKeyWithItsValueKinds_AndDropsTheIntelParentOnlyWhenEmpty()
    {
        // A fresh name keeps runs from colliding on keys left behind.
        string name = "upgrade-" + Guid.NewGuid().ToString("N");
        // The old location has no Software level under the current user.
        RegistryKey source = Registry.CurrentUser.CreateSubKey(@"Intel\JalviNia\" + name);
        // An int is written as DWord, and Upgrade must keep that kind.
        source.SetValue("request_id", 12);
        source.SetValue("KeyCreateTime", 1234567890123L, RegistryValueKind.QWord);
        source.CreateSubKey("sub").SetValue("Thumbprint", "AB12");
        try
        {
            Calls.Upgrade();

            RegistryKey moved = Registry.CurrentUser.OpenSubKey(@"Software\Intel\JalviNia\" + name);
            Assert.Equal(RegistryValueKind.DWord, moved.GetValueKind("request_id"));
            Assert.Equal(12, moved.GetValue("request_id"));
            Assert.Equal(1234567890123L, moved.GetValue("KeyCreateTime"));
            Assert.Equal("AB12", moved.OpenSubKey("sub").GetValue("Thumbprint"));
            // Once emptied, both old parents are removed.
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Intel\JalviNia"));
            Assert.Null(Registry.CurrentUser.OpenSubKey("Intel"));

            // A parent that still holds a value of its own is not empty and stays.
            Registry.CurrentUser.CreateSubKey(@"Intel\JalviNia\" + name);
            // Intel gets a value of its own, so only the emptied JalviNia beneath it goes.
            Registry.CurrentUser.CreateSubKey("Intel").SetValue("other", "kept");
            Calls.Upgrade();
            Assert.Equal("kept", Registry.CurrentUser.OpenSubKey("Intel").GetValue("other"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Intel\JalviNia"));
        }
        finally
        {
            // Both the old and the new location are removed whatever the outcome.
            Registry.CurrentUser.DeleteSubKeyTree("Intel", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Intel\JalviNia\" + name, false);
        }
    }

    [Fact]
    public void Clean_RemovesActionsWithKeysOlderThanTheCardRemovalOrOutOfPolicy_AndFullCleanRemovesAll()
    {
        Registry.LocalMachine.CreateSubKey(PolicyKey).SetValue("CardDeleteTime", cardDeleteTime, RegistryValueKind.QWord);
        // Tick before CardDeleteTime.
        Action(old, cardDeleteTime - 1);
        // Tick after CardDeleteTime.
        Action(kept, cardDeleteTime + 1);
        Action(dropped, cardDeleteTime + 1);
        // Only kept and old are listed in policy, so dropped is out of policy.
        Registry.LocalMachine.CreateSubKey(PolicyActionsKey + "\\" + kept);
        Registry.LocalMachine.CreateSubKey(PolicyActionsKey + "\\" + old);
        // Taken before Clean, so it bounds cleanTime from below.
        long before = DateTime.Now.ToFileTime();

        Calls.Clean(false);

        Assert.False(Exists(old));     // key made before the card was removed, though still in policy
        Assert.True(Exists(kept));     // newer key, action in policy
        Assert.False(Exists(dropped)); // newer key, action gone from policy
        RegistryKey tasks = Registry.CurrentUser.OpenSubKey(ActionsKey);
        Assert.Equal(RegistryValueKind.QWord, tasks.GetValueKind("cleanTime"));
        Assert.InRange((long)tasks.GetValue("cleanTime"), before, DateTime.Now.ToFileTime());

        // A full clean removes an action that the normal clean kept.
        Calls.Clean(true);
        Assert.False(Exists(kept));
    }

    [Fact]
    public void GetcertificateFromCA_ReadsTheRequestState_AndWipesKeysOlderThanTheCardRemoval()
    {
        DateTime expirationDate;
        string error;
        Assert.False(Calls.GetcertificateFromCA("", null, out expirationDate, out error));
        Assert.Equal("action or templete must be set", error);

        // With no KeyCreateTime or request_id, no request has been sent.
        Action(kept, null);
        Assert.False(Calls.GetcertificateFromCA(kept, null, out expirationDate, out error));
        Assert.Equal("you need to send certificate enrollment request before", error);
        Action(kept, null).SetValue("Thumbprint", "AB12");
        Assert.False(Calls.GetcertificateFromCA(kept, null, out expirationDate, out error));
        Assert.Equal("certificate already installed", error);

        Registry.LocalMachine.CreateSubKey(PolicyKey).SetValue("CardDeleteTime", cardDeleteTime, RegistryValueKind.QWord);
        // A key time equal to CardDeleteTime already counts as expired.
        RegistryKey expired = Action(old, cardDeleteTime);
        expired.SetValue("request_id", 5);
        expired.SetValue("ca_url", "ca\\CA");
        expired.SetValue("ProviderName", "provider");
        Assert.False(Calls.GetcertificateFromCA(old, null, out expirationDate, out error));
        Assert.Equal("Keys are expired", error);
        // The values are wiped but the action key itself stays.
        Assert.Empty(Registry.CurrentUser.OpenSubKey(ActionsKey + "\\" + old).GetValueNames());
        // A failed call reports DateTime.MinValue.
        Assert.Equal(DateTime.MinValue, expirationDate);
    }
}
