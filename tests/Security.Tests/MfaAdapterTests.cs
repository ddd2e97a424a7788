using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using GALDEZO.MFA.Adapter;
using Xunit;

/// <summary>
/// The engine adapter (008) through the API the factor-management application calls, over the
/// MFA engine stand-in (stubs/MfaEngine) with a policy and Bluetooth devices written here.
/// </summary>
public class MfaAdapterTests : IDisposable
{
    readonly string folder = TestSupport.NewFolder();
    readonly string previousPolicy = Environment.GetEnvironmentVariable("MFA_POLICY_FILE");
    readonly string previousDevices = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES_FILE");
    // The engine keeps enrollments for the life of the process: each test has its own user.
    readonly SecurityIdentifier user = new SecurityIdentifier("S-1-5-21-1004-2004-3004-" + new Random().Next(1000, int.MaxValue));

    public MfaAdapterTests()
    {
        Environment.SetEnvironmentVariable("MFA_POLICY_FILE", Path.Combine(folder, "mfa-policy.txt"));
        Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES_FILE", Path.Combine(folder, "bluetooth-devices.txt"));
        // Policy lines, one per item. "factor" gives declaration, definition and support. "action"
        // gives a '+'-joined factor set and the action name, which runs to the end of the line, so
        // "VPN Login" keeps its space. "property" gives name, value and action. "parameter" gives
        // factor, key and value.
        File.WriteAllLines(Path.Combine(folder, "mfa-policy.txt"), new[]
        {
            "# the test policy",
            "version 3",
            "factor PtdFactor_Decl PtdFactor supported",
            "factor SecureBT SecureBT supported",
            "factor SoftBT SoftBT unsupported",
            "factor Face FaceEngine supported",
            "action PtdFactor_Decl+SecureBT OSLogin",
            "action Face OSLogin",
            "action PtdFactor_Decl VPN Login",
            "property IS_MANAGED true OSLogin",
            "parameter PtdFactor_Decl pinMinLength 4",
            "iphone SecureBT ALLOWED",
        });
        // The phone starts unpaired. Tests that need it paired rewrite the file.
        WriteDevices("unpaired");
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("MFA_POLICY_FILE", previousPolicy);
        Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES_FILE", previousDevices);
    }

    void WriteDevices(string phonePaired)
    {
        // Each device line holds address, "ble" or "classic", paired state, vendor, then a name
        // that runs to the end of the line. The '#' line and the blank line yield no device.
        File.WriteAllLines(Path.Combine(folder, "bluetooth-devices.txt"), new[]
        {
            "# devices in range",
            "001A7DDA7113 ble " + phonePaired + " apple Test iPhone",
            "",
            "A0B1C2D3E4F5 classic paired nonapple Headset",
        });
    }

    static async Task<int> Run(GALDEZO.MFA.Adapter.Action action)
    {
        // The action is disposed once its code is read, whatever that code is.
        using (action)
        {
            return await action.ExecuteAsync();
        }
    }

    async Task<FactorEnrollmentData> EnrollmentData(string factor)
    {
        using (var action = new GetFactorEnrollmentDataAction(user, factor))
        {
            Assert.Equal(SuccessCode.OK, await action.ExecuteAsync());
            return action.getFactorEnrollmentData();
        }
    }

    [Fact]
    public async Task CheckPolicyIsInstalled_FollowsThePolicyFile()
    {
        using (var action = new CheckPolicyIsInstalled())
        {
            Assert.Equal(SuccessCode.OK, await action.ExecuteAsync());
            Assert.Equal(PolicyInstallationStatus.Installed, action.InstallationStatus);
        }

        File.Delete(Path.Combine(folder, "mfa-policy.txt"));
        using (var action = new CheckPolicyIsInstalled())
        {
            Assert.Equal(SuccessCode.OK, await action.ExecuteAsync());
            Assert.Equal(PolicyInstallationStatus.NotInstalled, action.InstallationStatus);
        }
        using (var action = new AllFactorsDataAction(user))
        {
            // Without a policy the action fails, yet it still gives an empty factor list rather
            // than null.
            Assert.Equal(ErrorCode.POLICY_NOT_SET_ERROR, await action.ExecuteAsync());
            Assert.Empty(action.getFactorsData().factors);
        }
    }

    [Fact]
    public async Task AllFactorsData_ListsThePolicysFactorsWithTheirActions()
    {
        using (var action = new AllFactorsDataAction(user))
        {
            Assert.Equal(SuccessCode.OK, await action.ExecuteAsync());
            PolicyFactorsData data = action.getFactorsData();
            Assert.Equal(user.Value, data.user);
            // Taken from the policy's "version 3" line.
            Assert.Equal(3u, data.version);
            Assert.Equal(new[] { "PtdFactor_Decl", "SecureBT", "SoftBT", "Face" }, data.factors.Select(f => f.factorDeclarationName));
            FactorData pin = data.factors[0], soft = data.factors[2], face = data.factors[3];
            // Actions are gathered from every action line that names the factor. OSLogin comes
            // from the set shared with SecureBT.
            Assert.Equal(new[] { "OSLogin", "VPN Login" }, pin.actionName);
            Assert.Equal("FaceEngine", face.factorDefinitionName);
            Assert.True(face.isSupported);
            Assert.False(face.isEnrolled);
            Assert.False(soft.isSupported);
            // A factor named in no action line has an empty list, not null.
            Assert.Empty(soft.actionName);
        }
    }

    [Fact]
    public async Task EnrollFactor_ThenItsEnrollmentDataShowsItEnrolled()
    {
        using (var action = new EnrollFactor(user, "Face", new UiContext()))
        {
            Assert.Equal(SuccessCode.OK, await action.ExecuteAsync());
            Assert.Equal(FactorEnrollmentStatus.Enrolled, action.EnrollmentStatus);
        }
        // The engine keeps the enrollment, so a separate action sees it.
        Assert.True((await EnrollmentData("Face")).isEnrolled);
        using (var action = new AllFactorsDataAction(user))
        {
            await action.ExecuteAsync();
            Assert.True(action.getFactorsData().factors.Single(f => f.factorDeclarationName == "Face").isEnrolled);
        }

        // Another user is not enrolled; a factor the machine does not support is refused.
        using (var action = new GetFactorEnrollmentDataAction(new SecurityIdentifier("S-1-5-21-1-2-3-500"), "Face"))
        {
            await action.ExecuteAsync();
            Assert.False(action.getFactorEnrollmentData().isEnrolled);
        }
        using (var action = new EnrollFactor(user, "SoftBT", null))
        {
            // Refusal shows both in the returned code and in EnrollmentStatus.
            Assert.Equal(ErrorCode.UNSUPPORTED_FACTOR, await action.ExecuteAsync());
            Assert.Equal(FactorEnrollmentStatus.Unsupported, action.EnrollmentStatus);
        }
    }

    [Fact]
    public async Task ProofedUnenrollFactor_RemovesTheEnrollment()
    {
        Assert.Equal(SuccessCode.OK, await Run(new EnrollFactor(user, "Face", new UiContext())));

        Assert.Equal(SuccessCode.OK, await Run(new ProofedUnenrollFactor(user, "Face", new UiContext())));
        Assert.False((await EnrollmentData("Face")).isEnrolled);
        // Unenrolling again reports NOT_ENROLLED_ERROR.
        Assert.Equal(ErrorCode.NOT_ENROLLED_ERROR, await Run(new ProofedUnenrollFactor(user, "Face", new UiContext())));
    }

    [Fact]
    public async Task FactorsDataAction_GivesTheActionsFactorSetsAndProperties()
    {
        using (var action = new FactorsDataAction("OSLogin", user))
        {
            Assert.Equal(SuccessCode.OK, await action.ExecuteAsync());
            PolicyActionFactorsData data = action.getPolicyActionFactorsData();
            Assert.Equal(3u, data.version);
            // Each action line is one set, its factors split on '+'.
            Assert.Equal(new[] { new[] { "PtdFactor_Decl", "SecureBT" }, new[] { "Face" } }, data.sets);
            // Each factor of the sets is listed once, in order of first appearance.
            Assert.Equal(new[] { "PtdFactor_Decl", "SecureBT", "Face" }, data.factors.Select(f => f.factorDeclarationName));
            Assert.Equal(new[] { new[] { "IS_MANAGED", "true" } }, data.properties);
        }
        using (var action = new FactorsDataAction("VPN Login", user))
        {
            await action.ExecuteAsync();
            Assert.Equal(new[] { new[] { "PtdFactor_Decl" } }, action.getPolicyActionFactorsData().sets);
            // An action without properties gives null, not an empty array.
            Assert.Null(action.getPolicyActionFactorsData().properties);
        }
        // An action name absent from the policy is an invalid parameter.
        Assert.Equal(ErrorCode.INVALID_PARAMETER_ERROR, await Run(new FactorsDataAction("NoSuchAction", user)));
    }

    [Fact]
    public async Task GetFactorEnrollmentParameters_GivesThePolicysParameters()
    {
        using (var action = new GetFactorEnrollmentParametersAction("PtdFactor_Decl"))
        {
            Assert.Equal(SuccessCode.OK, await action.ExecuteAsync());
            FactorEnrollmentParameter parameter = action.getFactorEnrollmentParameters().Single();
            Assert.Equal("pinMinLength", parameter.key);
            Assert.Equal("4", parameter.value);
        }
        using (var action = new GetFactorEnrollmentParametersAction("Face"))
        {
            await action.ExecuteAsync();
            // A factor with no parameter lines gives an empty list.
            Assert.Empty(action.getFactorEnrollmentParameters());
        }
    }

    [Fact]
    public async Task GetBluetoothDevices_ListsTheDevicesInRange()
    {
        using (var action = new GetBluetoothDevices(user, "SecureBT"))
        {
            Assert.Equal(SuccessCode.OK, await action.ExecuteAsync());
            Assert.Equal(2, action.Devices.Length);
            BluetoothDevice phone = action.Devices[0], headset = action.Devices[1];
            Assert.Equal(new byte[] { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 }, phone.mac_address);
            // "ble" maps to LowEnergy and "classic" to Normal.
            Assert.Equal(BluetoothDeviceType.LowEnergy, phone.device_type);
            Assert.Equal(BluetoothDeviceVendor.Apple, phone.device_vendor);
            Assert.False(phone.is_paired);
            Assert.Equal("Test iPhone", phone.name);
            Assert.Equal(BluetoothDeviceType.Normal, headset.device_type);
            Assert.Equal(BluetoothDeviceVendor.NonApple, headset.device_vendor);
            Assert.True(headset.is_paired);
        }
        Assert.Equal(ErrorCode.UNSUPPORTED_FACTOR, await Run(new GetBluetoothDevices(user, "SoftBT")));
    }

    [Fact]
    public async Task EnrollBluetoothFactor_EnrollsThePairedPhone()
    {
        byte[] address = { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 };
        // While the phone is unpaired it is not pre-enrolled, so pairing must come first.
        Assert.Equal(ErrorCode.FACTOR_NOT_PRE_ENROLLED, await Run(new EnrollBluetoothFactor(user, "SecureBT", address, BluetoothDeviceType.LowEnergy)));

        WriteDevices("paired");
        // The type must match the device file, which lists the phone as "ble". Asking for Normal
        // fails.
        Assert.Equal(ErrorCode.ENROLLMENT_ERROR, await Run(new EnrollBluetoothFactor(user, "SecureBT", address, BluetoothDeviceType.Normal)));
        Assert.Equal(SuccessCode.OK, await Run(new EnrollBluetoothFactor(user, "SecureBT", address, BluetoothDeviceType.LowEnergy)));

        FactorEnrollmentData data = await EnrollmentData("SecureBT");
        Assert.True(data.isEnrolled);
        // The address is given as colon-separated upper-case hex. EnrollmentValidity comes from
        // the policy's last line.
        Assert.Equal(new[] { "BDAddress=00:1A:7D:DA:71:13", "Phone=iPhone", "EnrollmentValidity=ALLOWED" }, data.properties.Select(p => p.key + "=" + p.value));
    }

    [Fact]
    public async Task GetBTState_GivesSupportAndIphoneEnrollment()
    {
        using (var action = new GetBTStateAction("SecureBT"))
        {
            Assert.Equal(SuccessCode.OK, await action.ExecuteAsync());
            Assert.True(action.getBTState().isFactorSupported);
            Assert.Equal(iPhoneEnrollmentAllowed.ALLOWED, action.getBTState().state);
        }
        using (var action = new GetBTStateAction("SoftBT"))
        {
            await action.ExecuteAsync();
            Assert.False(action.getBTState().isFactorSupported);
            // An unsupported factor reports NOT_ALLOWED; the policy's allowance names SecureBT
            // only.
            Assert.Equal(iPhoneEnrollmentAllowed.NOT_ALLOWED, action.getBTState().state);
        }
    }

    [Fact]
    public async Task EnrollPtdFactor_TakesThePinEnteredOnThePad()
    {
        // The events are set from the engine's side. Waits are bounded to 10 seconds so a hang
        // fails the test instead of blocking it.
        var ready = new ManualResetEventSlim();
        var refused = new ManualResetEventSlim();
        var finished = new ManualResetEventSlim();
        int started = 0, refusedCode = 0;
        using (var action = new EnrollPtdFactor(user, "PtdFactor_Decl"))
        {
            action.PtdReady += ready.Set;
            // Counted to show ExecutionStarted fires once, even though the first entry is refused.
            action.ExecutionStarted += () => started++;
            action.ExecutionFinished += finished.Set;
            action.Ui.SetErrorMessageHandler((code, message) => { refusedCode = code; refused.Set(); });
            // Not awaited yet: the keys are clicked while the action waits for the PIN.
            var result = action.ExecuteAsync();
            Assert.True(ready.Wait(10000));
            Assert.True(action.Executing);

            // Ten keys in two rows of five, 100 pixels apart; their digits are hidden from the host.
            action.Ui.Create(IntPtr.Zero, 0, 0, 500, 200, new PtdAttributes { ButtonXSize = 60, ButtonYSize = 60 });
            Func<int, int, ClickTarget> click = (x, y) => { action.Ui.MouseDown((ushort)x, (ushort)y); return action.Ui.MouseUp((ushort)x, (ushort)y); };
            Assert.Equal(ClickTarget.UniqueButton, click(50, 50));
            Assert.Equal(ClickTarget.UniqueButton, click(150, 150));
            // A second press of the same key is reported as repeated but still adds a digit. These
            // three clicks make the three-digit entry refused below.
            Assert.Equal(ClickTarget.RepeatedButton, click(50, 50));
            // Keys 60 pixels wide and 100 apart leave 40-pixel gaps, and x 95 lands in one.
            Assert.Equal(ClickTarget.NoButton, click(95, 50));     // between two keys

            // Three digits are fewer than the policy's pinMinLength: the entry is refused.
            action.Ui.Submit();
            Assert.True(refused.Wait(10000));
            Assert.Equal(ErrorCode.APPLET_ERR_PIN_POLICY_FAILURE, refusedCode);
            // The code given to the handler and the status value agree until the message is
            // dismissed, which resets the status to 0.
            Assert.Equal((uint)ErrorCode.APPLET_ERR_PIN_POLICY_FAILURE, action.Ui.GetErrorStatusValue());
            action.Ui.DismissErrorMessage();
            Assert.Equal(0u, action.Ui.GetErrorStatusValue());

            // Four different keys in the top row meet pinMinLength 4.
            foreach (int x in new[] { 50, 150, 250, 350 })
            {
                click(x, 50);
            }
            action.Ui.Submit();
            Assert.Equal(SuccessCode.OK, await result);
            Assert.False(action.Executing);
            Assert.True(finished.Wait(10000));
            Assert.Equal(1, started);
        }
        Assert.True((await EnrollmentData("PtdFactor_Decl")).isEnrolled);

        // Leaving the page aborts the wait for the PIN.
        using (var action = new EnrollPtdFactor(user, "PtdFactor_Decl"))
        {
            // Aborting as soon as the pad is ready makes the action end with FAIL.
            action.PtdReady += action.Abort;
            Assert.Equal(ErrorCode.FAIL, await action.ExecuteAsync());
        }
    }

    /// <summary>A caller's UI thread: what is posted to it runs when the test pumps it.</summary>
    sealed class QueueContext : SynchronizationContext
    {
        readonly System.Collections.Concurrent.BlockingCollection<System.Action> queue = new System.Collections.Concurrent.BlockingCollection<System.Action>();

        /// <summary>
        /// Only Post is queued. Send keeps the base behaviour and runs inline.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

        public void RunUntil(Task task)
        {
            System.Action next;
            // The loop drains the queue even after the task completes, so callbacks posted before
            // completion still run. The 100 ms wait lets it notice completion.
            while (!task.IsCompleted || queue.Count > 0)
            {
                if (queue.TryTake(out next, 100))
                {
                    next();
                }
            }
        }
    }

    [Fact]
    public void PtdActions_RaiseTheirEventsOnTheCallersContext()
    {
        var context = new QueueContext();
        var previous = SynchronizationContext.Current;
        int thread = Thread.CurrentThread.ManagedThreadId;
        var seen = new System.Collections.Generic.List<string>();
        // Names raised off the test thread get " elsewhere", so the expected lists match only if
        // every event ran on this thread.
        Func<string, string> on = name => name + (Thread.CurrentThread.ManagedThreadId == thread ? "" : " elsewhere");
        // Installed before the actions are created and run. It is put back in finally because it
        // belongs to the test thread.
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            using (var action = new EnrollPtdFactor(user, "PtdFactor_Decl"))
            {
                Action<int> enter = digits =>
                {
                    // Clicks the top row from x 50 in steps of 100: two digits give 50 and 150,
                    // four give 50 through 350.
                    for (int x = 50; x < 100 * digits; x += 100)
                    {
                        action.Ui.MouseDown((ushort)x, 50);
                        action.Ui.MouseUp((ushort)x, 50);
                    }
                    action.Ui.Submit();
                };
                // Two digits fall short of pinMinLength 4, so the refusal handler runs and enters
                // four.
                action.PtdReady += () => { seen.Add(on("ready")); action.Ui.Create(IntPtr.Zero, 0, 0, 500, 200, new PtdAttributes()); enter(2); };
                action.Ui.SetErrorMessageHandler((code, message) => { seen.Add(on("refused")); enter(4); });
                action.ExecutionFinished += () => seen.Add(on("finished"));
                Task<int> result = action.ExecuteAsync();
                // Posted handlers run only here, on the test thread, until the task completes.
                context.RunUntil(result);
                // The task is complete after RunUntil, so Result does not block.
                Assert.Equal(SuccessCode.OK, result.Result);
            }
            Assert.Equal(new[] { "ready", "refused", "finished" }, seen);

            // The secure Bluetooth enrollment hands its display over before the engine enrolls.
            WriteDevices("paired");
            seen.Clear();
            using (var action = new EnrollBluetoothFactor(user, "SecureBT", new byte[] { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 }, BluetoothDeviceType.LowEnergy))
            {
                action.PtdReady += () => seen.Add(on("ready"));
                Task<int> result = action.ExecuteAsync();
                context.RunUntil(result);
                Assert.Equal(SuccessCode.OK, result.Result);
            }
            // The Bluetooth enrollment raises only PtdReady here.
            Assert.Equal(new[] { "ready" }, seen);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    [Fact]
    public void ReturnCodes_AreTestedBySign()
    {
        Assert.True(SuccessCode.IsSuccessCode(SuccessCode.OK));
        // Success is judged by sign, not by equality with OK, so _FALSE and ENROLLMENT_EXPIRED
        // also count.
        Assert.True(SuccessCode.IsSuccessCode(SuccessCode._FALSE));
        Assert.True(SuccessCode.IsSuccessCode(SuccessCode.ENROLLMENT_EXPIRED));
        Assert.False(SuccessCode.IsSuccessCode(ErrorCode.ENGINE_NOT_AVAILABLE));
        Assert.True(ErrorCode.IsErrorCode(ErrorCode.POLICY_NOT_SET_ERROR));
        Assert.True(ErrorCode.IsErrorCode(ErrorCode.FAIL));
        // Applet codes are small and positive: not errors by this rule.
        Assert.False(ErrorCode.IsErrorCode(ErrorCode.APPLET_ERR_INVALID_PIN));
    }
}
