// Declarations of the native types that the decompiled 008 code points to and does not declare:
// C++ standard library instantiations (std), the engine adapter's native classes (galdezo), the
// nested lambda types of the adapter, the C runtime's structs and the module initialiser's state.
// They are opaque here: empty structs, sized where the code shows the size (an 8-byte block freed
// with delete(p, 8), three pointer words, a string with its size at +16 and capacity at +20).
// Below them, the Module1 native members that the code calls and nothing declares, in the form
// of the existing externs.

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace std
{
    /// <summary>
    /// Without a Size each of these has the one-byte size of an empty C# struct, so none can be
    /// read field by field; they can stand only as pointer targets or as one-byte values passed by
    /// value.
    /// </summary>
    [NativeCppClass] internal struct _Container_base0 { }
    [NativeCppClass] internal struct _Container_base12 { }
    [NativeCppClass] internal struct _Iterator_base0 { }
    [NativeCppClass] internal struct _Iterator_base12 { }
    [NativeCppClass] internal struct _Locinfo { }
    [NativeCppClass] internal struct _One_then_variadic_args_t { }
    [NativeCppClass] internal struct _Really_trivial_ptr_iterator_tag { }
    [NativeCppClass] internal struct _Ref_count_base { }
    [NativeCppClass] internal struct _Trivially_copyable_ptr_iterator_tag { }
    [NativeCppClass] internal struct _Zero_then_variadic_args_t { }
    /// <summary>
    /// Size fixes what sizeof, stackalloc, arrays and pointer steps see for the type, so it has to
    /// equal the native size. With Size=4, p + 3 lies 12 bytes past p.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass] internal struct bf { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct bk { }
    [NativeCppClass] internal struct bq { }
    [NativeCppClass] internal struct cf { }
    /// <summary>
    /// ayo, axh, bin and czz all take this 24-byte type by pointer, and ayo and bin return one, so
    /// a change to its Size changes every one of those calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass] internal struct cz { }
    [NativeCppClass] internal struct dc { }
    [NativeCppClass] internal struct di { }
    [NativeCppClass] internal struct dl { }
    [StructLayout(LayoutKind.Sequential, Size=40), NativeCppClass] internal struct dn { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct ds { }
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct dt { }
    [NativeCppClass] internal struct dx { }
    [NativeCppClass] internal struct ee { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct er { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct es { }
    [NativeCppClass] internal struct ev { }
    [NativeCppClass] internal struct ew { }
    [NativeCppClass] internal struct exception_ptr { }
    [NativeCppClass] internal struct ez { }
    [NativeCppClass] internal struct fa { }
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct ff { }
    [NativeCppClass] internal struct fi { }
    [NativeCppClass] internal struct fl { }
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct fm { }
    [NativeCppClass] internal struct forward_iterator_tag { }
    [NativeCppClass] internal struct fp { }
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct fs { }
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct gq { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct kr { }
    [NativeCppClass] internal struct ku { }
    [NativeCppClass] internal struct la { }
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct lb { }
    [NativeCppClass] internal struct ld { }
    [NativeCppClass] internal struct lw { }
    [NativeCppClass] internal struct lx { }
    [NativeCppClass] internal struct ly { }
    [NativeCppClass] internal struct lz { }
    [NativeCppClass] internal struct mc { }
    [NativeCppClass] internal struct md { }
    [NativeCppClass] internal struct mf { }
    [NativeCppClass] internal struct mg { }
    [NativeCppClass] internal struct mh { }
    [NativeCppClass] internal struct mi { }
    [NativeCppClass] internal struct mj { }
    [NativeCppClass] internal struct ml { }
    [NativeCppClass] internal struct mm { }
    [StructLayout(LayoutKind.Sequential, Size=64), NativeCppClass] internal struct mn { }
    [NativeCppClass] internal struct mo { }
    [NativeCppClass] internal struct mp { }
    [NativeCppClass] internal struct mq { }
    [NativeCppClass] internal struct mr { }
    [NativeCppClass] internal struct ms { }
    [NativeCppClass] internal struct mt { }
    [NativeCppClass] internal struct mu { }
    [NativeCppClass] internal struct mv { }
    [NativeCppClass] internal struct mw { }
    [NativeCppClass] internal struct mx { }
    [NativeCppClass] internal struct my { }
    [NativeCppClass] internal struct mz { }
    [NativeCppClass] internal struct nd { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct oa { }
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct oe { }
    [NativeCppClass] internal struct of { }
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct ok { }
    [NativeCppClass] internal struct om { }
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct oo { }
    /// <summary>
    /// Each Ptr type and its PtrBase are declared with the same 8 bytes; keep the two sizes equal
    /// when changing either. The RefCount types carry no Size, so their contents cannot be read
    /// from here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct AuthenticatedUnenrollPtdFactorPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct CheckFactorEnrollmentPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct CheckFactorEnrollmentPtrBase { }
    [NativeCppClass] internal struct CheckFactorEnrollmentRefCount { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct CheckPolicyIsInstalledPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct CheckPolicyIsInstalledPtrBase { }
    [NativeCppClass] internal struct CheckPolicyIsInstalledRefCount { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct EnrollBluetoothFactorPtr { }
    [NativeCppClass] internal struct qt { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct EnrollBluetoothFactorPtrBase { }
    [NativeCppClass] internal struct EnrollBluetoothFactorRefCount { }
    [NativeCppClass] internal struct random_access_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct EnrollFactorPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct EnrollFactorPtrBase { }
    [NativeCppClass] internal struct EnrollFactorRefCount { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct EnrollPtdFactorPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct EnrollPtdFactorPtrBase { }
    [NativeCppClass] internal struct EnrollPtdFactorRefCount { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct FactorsDataActionPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct FactorsDataActionPtrBase { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct GetBluetoothDevicesPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct GetBTStateActionPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct GetBTStateActionPtrBase { }
    [NativeCppClass] internal struct GetBTStateActionRefCount { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct GetFactorEnrollmentDataActionPtr { }
    [NativeCppClass] internal struct vo { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct GetFactorEnrollmentDataActionPtrBase { }
    [NativeCppClass] internal struct vr { }
    [NativeCppClass] internal struct vs { }
    [NativeCppClass] internal struct vt { }
    [NativeCppClass] internal struct vu { }
    [NativeCppClass] internal struct GetFactorEnrollmentDataActionRefCount { }
    [NativeCppClass] internal struct vw { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct GetUsersActionPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct GetUsersActionPtrBase { }
    [NativeCppClass] internal struct GetUsersActionRefCount { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct GetFactorEnrollmentParametersActionPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct GetFactorEnrollmentParametersActionPtrBase { }
    [NativeCppClass] internal struct GetFactorEnrollmentParametersActionRefCount { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct NoopActionPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct NoopActionPtrBase { }
    [NativeCppClass] internal struct NoopActionRefCount { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct ProofedUnenrollFactorPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct ProofedUnenrollFactorPtrBase { }
    [NativeCppClass] internal struct ProofedUnenrollFactorRefCount { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct ProofedUnenrollPtdFactorPtr { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct ProofedUnenrollPtdFactorPtrBase { }
    [NativeCppClass] internal struct ProofedUnenrollPtdFactorRefCount { }
    /// <summary>
    /// 40 bytes, passed to css by pointer; CallbackFuncBase below has no Size, so the two are not
    /// the same size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=40), NativeCppClass] internal struct CallbackFuncClass { }
    [NativeCppClass] internal struct CallbackFuncBase { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct yq { }
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct zb { }
    /// <summary>
    /// A nested type is a separate type in C#: the 16 bytes of _Bxty do not add to the enclosing
    /// struct, so fe's 24 bytes and fd's default size are set on their own.
    /// </summary>
    [NativeCppClass] internal struct fd { [StructLayout(LayoutKind.Sequential, Size=16), NativeCppClass] internal struct _Bxty { } }
    [StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass] internal struct fe { [StructLayout(LayoutKind.Sequential, Size=16), NativeCppClass] internal struct _Bxty { } }
    /// <summary>
    /// The nested types are unsized; cxm returns a _Locimp pointer, which can only be passed on,
    /// not read.
    /// </summary>
    [NativeCppClass] internal struct locale
    {
        [NativeCppClass] internal struct _Locimp { }
        [NativeCppClass] internal struct facet { }
        [NativeCppClass] internal struct id { }
    }
    /// <summary>
    /// These static classes hold no state and only give the nested struct its two-level name, so
    /// v.__l2.bl and w.__l2.rh are distinct types.
    /// </summary>
    internal static class v
    {
        internal static class __l2 { [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct bl { } }
    }
    internal static class w
    {
        internal static class __l2 { [StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass] internal struct rh { } }
    }
}

namespace std.chrono
{
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass] internal struct bj { }
}

namespace galdezo.fnd
{
    [NativeCppClass] internal struct exception { }
    [NativeCppClass] internal struct Buffer { }
}

namespace galdezo.mfa.adapter
{
    /// <summary>
    /// 12 bytes; IActionHandler below is unsized, so the two cannot stand in for each other by
    /// value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass] internal struct ActionHandler { }
    [NativeCppClass] internal struct IActionHandler { }
    [NativeCppClass] internal struct CheckFactorEnrollment { }
    [NativeCppClass] internal struct CheckPolicyIsInstalled { }
    [NativeCppClass] internal struct EnrollBluetoothFactor { }
    [NativeCppClass] internal struct EnrollFactor { }
    [NativeCppClass] internal struct EnrollPtdFactor { }
    [NativeCppClass] internal struct FactorsDataAction { }
    [NativeCppClass] internal struct GetBTStateAction { }
    [NativeCppClass] internal struct GetFactorEnrollmentDataAction { }
    [NativeCppClass] internal struct GetFactorEnrollmentParametersAction { }
    [NativeCppClass] internal struct GetUsersAction { }
    [NativeCppClass] internal struct NoopAction { }
    [NativeCppClass] internal struct ProofedUnenrollFactor { }
    [NativeCppClass] internal struct ProofedUnenrollPtdFactor { }
    [NativeCppClass] internal struct FactorEnrollmentDataAdapter { }
    /// <summary>
    /// 68 bytes with an alignment of one, so arrays of it are packed: element 3 starts 204 bytes
    /// after element 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=68), NativeCppClass] internal struct FactorData { }
    /// <summary>
    /// Pointer differences count in 48-byte units: two pointers 480 bytes apart give 10. cmr, cnc
    /// and coc take two or three such pointers, so this Size has to match the native one exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=48), NativeCppClass] internal struct FactorEnrollmentPropertyAdapter { }
    /// <summary>
    /// 24 bytes; pointer steps over it move 24 bytes at a time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass] internal struct UserSID { }

    /// <summary>
    /// An enum with no members still has int underneath, so any number cast in from native code
    /// keeps its value, and Enum.IsDefined is false for every value until members are added.
    /// </summary>
    internal enum FactorEnrollmentStatus { }
    internal enum PolicyInstallationStatus { }
    internal enum BluetoothDeviceType { }
}

namespace GALDEZO.MFA.Adapter
{
    /// <summary>
    /// C# namespaces are case-sensitive, so GALDEZO.MFA.Adapter is a separate namespace from
    /// galdezo.mfa.adapter; moving these types across changes their identity.
    /// </summary>
    internal static class c
    {
        internal static class __l2 { [NativeCppClass] internal struct ym { } }
    }
    internal static class d
    {
        internal static class __l3 { [NativeCppClass] internal struct dm { } }
    }
    internal static class e
    {
        internal static class __l2 { [NativeCppClass] internal struct za { } }
    }
}

namespace CrtImplementationDetails
{
    /// <summary>
    /// No members and an int underneath: values cast in from native code keep their number.
    /// </summary>
    internal enum Progress { }
}

/// <summary>
/// These sit in the global namespace and are named without a prefix, so no other global type may
/// share one of these names.
/// </summary>
[NativeCppClass] internal struct _Cvtvec { }
[NativeCppClass] internal struct _Mbstatet { }
[NativeCppClass] internal struct __std_exception_data { }
[NativeCppClass] internal struct _s__ThrowInfo { }
[NativeCppClass] internal struct type_info { }
[NativeCppClass] internal struct _EXCEPTION_POINTERS { }

/// <summary>
/// Native members of the module that the code calls and nothing declares: its own compiled C++
/// functions (destructors, shared-pointer and vector helpers, the control-block release
/// ReleaseRefCount, the length errors), in the form of the existing externs.
/// </summary>
internal partial class Module1
{
    /// <summary>
    /// MethodImplOptions.Unmanaged with no DllImport means the body is native code reached without
    /// a DLL lookup. PreserveSig keeps the native return value as the result, with no HRESULT
    /// conversion. SuppressUnmanagedCodeSecurity drops the permission stack walk on each call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseRefCount(uint p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bnr(std.oe* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void css(std.CallbackFuncClass* p0);
    /// <summary>
    /// The sbyte* arguments are raw pointers to 8-bit characters: no string conversion happens at
    /// the call, so managed buffers passed here have to be pinned for its length.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cz* ayo(std.cz* p0, sbyte* p1, uint p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axh(std.cz* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axn(std.dn* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axx(std.dt* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void bao();
    /// <summary>
    /// The tag is passed by value. It has to stay an unsized empty struct, or the argument layout
    /// of this call changes.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bbb(std.dt* p0, sbyte* p1, sbyte* p2, std.forward_iterator_tag p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bbn(sbyte* p0, sbyte* p1, sbyte* p2, std.fi* p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* bcq(sbyte* p0, sbyte* p1, sbyte* p2, std.fi* p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bfq(std.lx* p0);
    /// <summary>
    /// lb is 12 bytes, so for two lb pointers 120 bytes apart, p1 - p0 is 10.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bfx(std.lb* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void bgv();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cz* bin(std.lb* p0, int p1, std.cz* p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* blq(galdezo.mfa.adapter.FactorData* p0, uint p1);
    /// <summary>
    /// The third argument of these externs is passed by value, so its declared size is what goes on
    /// the stack; adding a Size to cf changes every such call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bsc(std.CheckFactorEnrollmentPtr* p0, galdezo.mfa.adapter.CheckFactorEnrollment* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bta(std.CheckPolicyIsInstalledPtr* p0, galdezo.mfa.adapter.CheckPolicyIsInstalled* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void btp(galdezo.mfa.adapter.EnrollFactor* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void buo(std.EnrollBluetoothFactorPtr* p0, galdezo.mfa.adapter.EnrollBluetoothFactor* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bup(std.er* p0, std.EnrollBluetoothFactorPtr* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bvs(std.EnrollFactorPtr* p0, galdezo.mfa.adapter.EnrollFactor* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bvt(std.er* p0, std.EnrollFactorPtr* p1);
    /// <summary>
    /// Plain byte pointers: no marshalling takes place, and the memory behind them has to stay
    /// fixed for the whole call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bvu(byte* p0, byte* p1, byte* p2, std.of* p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bwt(std.EnrollPtdFactorPtr* p0, galdezo.mfa.adapter.EnrollPtdFactor* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bwu(std.er* p0, std.EnrollPtdFactorPtr* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void byr(std.ly* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void bzi();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bzp(std.mz* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* bzt(std.mc* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void cbg(std.FactorsDataActionPtr* p0, galdezo.mfa.adapter.FactorsDataAction* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.lb* cbn(std.lb* p0, std.lb* p1, std.lb* p2, std.mr* p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ckt(std.GetBTStateActionPtr* p0, galdezo.mfa.adapter.GetBTStateAction* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void clq(std.vo* p0, std.vo* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void clx(std.vo* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void cmd();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void cmr(galdezo.mfa.adapter.FactorEnrollmentPropertyAdapter* p0, galdezo.mfa.adapter.FactorEnrollmentPropertyAdapter* p1, std.vr* p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void cmx(std.GetFactorEnrollmentDataActionPtr* p0, galdezo.mfa.adapter.GetFactorEnrollmentDataAction* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe galdezo.mfa.adapter.FactorEnrollmentPropertyAdapter* cnc(galdezo.mfa.adapter.FactorEnrollmentPropertyAdapter* p0, galdezo.mfa.adapter.FactorEnrollmentPropertyAdapter* p1, galdezo.mfa.adapter.FactorEnrollmentPropertyAdapter* p2, std.vr* p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void coc(galdezo.mfa.adapter.FactorEnrollmentPropertyAdapter* p0, galdezo.mfa.adapter.FactorEnrollmentPropertyAdapter* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void coq(std.GetUsersActionPtr* p0, galdezo.mfa.adapter.GetUsersAction* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void cpo(std.GetFactorEnrollmentParametersActionPtr* p0, galdezo.mfa.adapter.GetFactorEnrollmentParametersAction* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void cqi(std.NoopActionPtr* p0, galdezo.mfa.adapter.NoopAction* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void crd(std.ProofedUnenrollFactorPtr* p0, galdezo.mfa.adapter.ProofedUnenrollFactor* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void csa(std.ProofedUnenrollPtdFactorPtr* p0, galdezo.mfa.adapter.ProofedUnenrollPtdFactor* p1, std.cf p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void csb(std.er* p0, std.ProofedUnenrollPtdFactorPtr* p1);
    /// <summary>
    /// U1 marshals the bool as a single byte holding 0 or 1, instead of the default 4-byte Win32
    /// BOOL; the native side reads one byte.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale._Locimp* cxm([MarshalAs(UnmanagedType.U1)] bool p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void czz(std.cz* p0, std.cz* p1);
}
