// Diagnostics logs to CommonApplicationData\<company>\<product>\<component>\Logs, the client log folder the
// recovery tool (002) collects; RegistryAccess reads the policy and client settings under these HKLM roots.
[assembly: AssemblyLogCompany("Intel")]
[assembly: AssemblyLogProduct("JalviNia")]
[assembly: AssemblyLogComponent("Client")]
[assembly: AssemblyRegPolicyRoot(@"SOFTWARE\Policies\Intel\JalviNia")]
[assembly: AssemblyRegClientRoot(@"SOFTWARE\Intel\JalviNia\Client")]
