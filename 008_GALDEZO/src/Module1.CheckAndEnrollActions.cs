/*
 * Converts enum values between the native adapter and the managed adapter, and provides low-level
 * helpers for the 8-byte shared-pointer slots that hold the native action objects, for a byte
 * vector, for a vector of 12-byte elements and for 64-byte list nodes. Memory is read and written
 * as 32-bit words: every pointer is cast to int, so a slot is an object word at offset 0 and a
 * control-block word at offset 4. Construct helpers zero their words before any other call runs,
 * Release helpers drop only the control-block reference, and Delete helpers also free the storage
 * when bit 0 of the flag is set. Vector helpers keep begin at offset 0 and end of capacity at
 * offset 8, and measure sizes by subtracting those words. Allocation byte counts saturate to
 * uint.MaxValue when count times element size would overflow, and requests of 4096 bytes or more
 * go through AllocateAligned.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static GALDEZO.MFA.Adapter.FactorEnrollmentStatus ToManagedEnrollmentStatus(galdezo.mfa.adapter.FactorEnrollmentStatus status)
	{
		// Native values 1 to 5 map to the five named managed states in order. Any other value
		// falls to Unknown, so a 0, a negative value or a value above 5 from native code never
		// throws.
		return ((int)status switch
		{
			1 => GALDEZO.MFA.Adapter.FactorEnrollmentStatus.NotEnrolled, 
			2 => GALDEZO.MFA.Adapter.FactorEnrollmentStatus.Enrolled, 
			3 => GALDEZO.MFA.Adapter.FactorEnrollmentStatus.Expired, 
			4 => GALDEZO.MFA.Adapter.FactorEnrollmentStatus.Unsupported, 
			5 => GALDEZO.MFA.Adapter.FactorEnrollmentStatus.NeedsPrerequisite, 
			_ => GALDEZO.MFA.Adapter.FactorEnrollmentStatus.Unknown, 
		});
	}

	/// <summary>
	/// Scalar-deleting destructor for an 8-byte shared-pointer slot. Offset 4 holds the control
	/// block, which is released through ReleaseRefCount only when it is non-null.
	/// </summary>
	internal unsafe static void* CheckFactorEnrollmentPtrDelete(std.CheckFactorEnrollmentPtr* s, uint A_0)
	{
		// The control-block word is read as a signed int and reinterpreted as uint, so a zero word
		// means no shared owner and skips the release.
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
		// Bit 0 of A_0 decides whether the object's own 8 bytes are freed as well, or only
		// destroyed in place. The same flag rule applies to CheckPolicyIsInstalledPtrDelete,
		// EnrollBluetoothFactorPtrDelete, EnrollFactorPtrDelete, EnrollPtdFactorPtrDelete and
		// FactorsDataActionPtrDelete.
		if ((A_0 & 1u) != 0)
		{
			delete(s, 8u);
		}
		return s;
	}

	/// <summary>
	/// Releases only the control-block reference and leaves the stored object pointer as it is. The
	/// same pattern is used by CheckFactorEnrollmentPtrBaseRelease,
	/// CheckPolicyIsInstalledPtrRelease, CheckPolicyIsInstalledPtrBaseRelease,
	/// EnrollBluetoothFactorPtrRelease, EnrollBluetoothFactorPtrBaseRelease,
	/// EnrollFactorPtrRelease, EnrollFactorPtrBaseRelease, EnrollPtdFactorPtrRelease,
	/// EnrollPtdFactorPtrBaseRelease, FactorsDataActionPtrRelease and
	/// FactorsDataActionPtrBaseRelease.
	/// </summary>
	internal unsafe static void CheckFactorEnrollmentPtrRelease(std.CheckFactorEnrollmentPtr* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	internal unsafe static void CheckFactorEnrollmentPtrBaseRelease(std.CheckFactorEnrollmentPtrBase* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	/// <summary>
	/// Both pointer words are zeroed before bsc runs, so the slot is empty if bsc stores nothing.
	/// CheckPolicyIsInstalledPtrConstruct, EnrollBluetoothFactorPtrConstruct,
	/// EnrollFactorPtrConstruct, EnrollPtdFactorPtrConstruct and FactorsDataActionPtrConstruct
	/// follow the same order.
	/// </summary>
	internal unsafe static std.CheckFactorEnrollmentPtr* CheckFactorEnrollmentPtrConstruct(std.CheckFactorEnrollmentPtr* s, galdezo.mfa.adapter.CheckFactorEnrollment* _Px)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		// A default std.cf value goes to bsc together with the slot and the object pointer.
		var t = default(std.cf);
		bsc(s, _Px, t);
		// The slot itself is returned so callers can chain the construction.
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.CheckFactorEnrollment* CheckFactorEnrollmentPtrGet(std.CheckFactorEnrollmentPtr* s)
	{
		// Reads only the object word at offset 0. The control block is not touched, so the
		// reference count does not change.
		return (galdezo.mfa.adapter.CheckFactorEnrollment*)(*(int*)s);
	}

	/// <summary>
	/// Zeroes both words without storing an object, so the base slot starts empty and a Release on
	/// it skips ReleaseRefCount.
	/// </summary>
	internal unsafe static std.CheckFactorEnrollmentPtrBase* CheckFactorEnrollmentPtrBaseConstruct(std.CheckFactorEnrollmentPtrBase* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.CheckFactorEnrollment* CheckFactorEnrollmentPtrBaseGet(std.CheckFactorEnrollmentPtrBase* s)
	{
		return (galdezo.mfa.adapter.CheckFactorEnrollment*)(*(int*)s);
	}

	/// <summary>
	/// The body is empty, so destroying this reference-count block does no work here.
	/// </summary>
	internal unsafe static void CheckFactorEnrollmentRefCountDestroy(std.CheckFactorEnrollmentRefCount* s)
	{
	}

	/// <summary>
	/// Both words are overwritten directly. Any control block already in the slot is not released
	/// and the new one gets no extra reference, so the caller must balance the counts itself.
	/// </summary>
	internal unsafe static void CheckFactorEnrollmentPtrSetPtrRep(std.CheckFactorEnrollmentPtr* s, galdezo.mfa.adapter.CheckFactorEnrollment* _Px, std._Ref_count_base* _Rx)
	{
		*(int*)s = (int)_Px;
		*(int*)((byte*)s + 4) = (int)_Rx;
	}

	internal unsafe static void CheckFactorEnrollmentPtrBaseSetPtrRep(std.CheckFactorEnrollmentPtrBase* s, galdezo.mfa.adapter.CheckFactorEnrollment* _Other_ptr, std._Ref_count_base* _Other_rep)
	{
		*(int*)s = (int)_Other_ptr;
		*(int*)((byte*)s + 4) = (int)_Other_rep;
	}

	/// <summary>
	/// The body is empty, so calling it stores nothing in the slot.
	/// </summary>
	internal unsafe static void CheckFactorEnrollmentPtrSetPtrRepAndEnableShared(std.CheckFactorEnrollmentPtr* _This, galdezo.mfa.adapter.CheckFactorEnrollment* _Ptr)
	{
	}

	/// <summary>
	/// The body is empty and none of its three arguments is read.
	/// </summary>
	internal unsafe static void CheckFactorEnrollmentPtrEnableShared(std.CheckFactorEnrollmentPtr* A_0, galdezo.mfa.adapter.CheckFactorEnrollment* A_1, std.cf A_2)
	{
	}

	internal unsafe static galdezo.mfa.adapter.PolicyInstallationStatus CheckPolicyIsInstalledStatus(galdezo.mfa.adapter.CheckPolicyIsInstalled* s)
	{
		// The native installation status is stored as a 32-bit value at offset 4 of the
		// CheckPolicyIsInstalled object. It is meant for ToManagedInstallationStatus.
		return (galdezo.mfa.adapter.PolicyInstallationStatus)(*(int*)((byte*)s + 4));
	}

	internal static GALDEZO.MFA.Adapter.PolicyInstallationStatus ToManagedInstallationStatus(galdezo.mfa.adapter.PolicyInstallationStatus status)
	{
		// Native 1 returns Installed. Otherwise s starts at -1, and native 2 flips it to ~(-1) =
		// 0, so native 2 gives managed value 0 and every other native value gives managed value
		// -1.
		if (status != (galdezo.mfa.adapter.PolicyInstallationStatus)1)
		{
			int s = -1;
			if (status == (galdezo.mfa.adapter.PolicyInstallationStatus)2)
			{
				s = ~s;
			}
			return (GALDEZO.MFA.Adapter.PolicyInstallationStatus)s;
		}
		return GALDEZO.MFA.Adapter.PolicyInstallationStatus.Installed;
	}

	internal unsafe static void* CheckPolicyIsInstalledPtrDelete(std.CheckPolicyIsInstalledPtr* s, uint A_0)
	{
		// The same release-then-optional-free steps as CheckFactorEnrollmentPtrDelete, for a
		// CheckPolicyIsInstalled slot.
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
		if ((A_0 & 1u) != 0)
		{
			delete(s, 8u);
		}
		return s;
	}

	internal unsafe static void CheckPolicyIsInstalledPtrRelease(std.CheckPolicyIsInstalledPtr* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	internal unsafe static void CheckPolicyIsInstalledPtrBaseRelease(std.CheckPolicyIsInstalledPtrBase* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	internal unsafe static std.CheckPolicyIsInstalledPtr* CheckPolicyIsInstalledPtrConstruct(std.CheckPolicyIsInstalledPtr* s, galdezo.mfa.adapter.CheckPolicyIsInstalled* _Px)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		var t = default(std.cf);
		// The zeroed slot, the object pointer and a default std.cf go to bta.
		bta(s, _Px, t);
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.CheckPolicyIsInstalled* CheckPolicyIsInstalledPtrGet(std.CheckPolicyIsInstalledPtr* s)
	{
		// Returns the stored object word with no change to the reference count.
		return (galdezo.mfa.adapter.CheckPolicyIsInstalled*)(*(int*)s);
	}

	internal unsafe static std.CheckPolicyIsInstalledPtrBase* CheckPolicyIsInstalledPtrBaseConstruct(std.CheckPolicyIsInstalledPtrBase* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.CheckPolicyIsInstalled* CheckPolicyIsInstalledPtrBaseGet(std.CheckPolicyIsInstalledPtrBase* s)
	{
		return (galdezo.mfa.adapter.CheckPolicyIsInstalled*)(*(int*)s);
	}

	internal unsafe static void CheckPolicyIsInstalledRefCountDestroy(std.CheckPolicyIsInstalledRefCount* s)
	{
	}

	/// <summary>
	/// Overwrites both words without releasing what was there before.
	/// </summary>
	internal unsafe static void CheckPolicyIsInstalledPtrSetPtrRep(std.CheckPolicyIsInstalledPtr* s, galdezo.mfa.adapter.CheckPolicyIsInstalled* _Px, std._Ref_count_base* _Rx)
	{
		*(int*)s = (int)_Px;
		*(int*)((byte*)s + 4) = (int)_Rx;
	}

	internal unsafe static void CheckPolicyIsInstalledPtrBaseSetPtrRep(std.CheckPolicyIsInstalledPtrBase* s, galdezo.mfa.adapter.CheckPolicyIsInstalled* _Other_ptr, std._Ref_count_base* _Other_rep)
	{
		*(int*)s = (int)_Other_ptr;
		*(int*)((byte*)s + 4) = (int)_Other_rep;
	}

	internal unsafe static void CheckPolicyIsInstalledPtrSetPtrRepAndEnableShared(std.CheckPolicyIsInstalledPtr* _This, galdezo.mfa.adapter.CheckPolicyIsInstalled* _Ptr)
	{
	}

	internal unsafe static void CheckPolicyIsInstalledPtrEnableShared(std.CheckPolicyIsInstalledPtr* A_0, galdezo.mfa.adapter.CheckPolicyIsInstalled* A_1, std.cf A_2)
	{
	}

	internal unsafe static std.oe* EnrollFactorContextData(galdezo.mfa.adapter.EnrollFactor* s)
	{
		// The context data is a ByteVector embedded in the EnrollFactor object, starting 56 bytes
		// in. Since ByteVectorDelete frees 12 bytes for a vector, it spans offsets 56 to 67,
		// before the status word at offset 76.
		return (std.oe*)((byte*)s + 56);
	}

	internal unsafe static void btt(galdezo.mfa.adapter.EnrollPtdFactor* s)
	{
		// The EnrollPtdFactor pointer is passed unchanged as an EnrollFactor, so this relies on an
		// EnrollPtdFactor starting with the EnrollFactor layout at the same address.
		btp((galdezo.mfa.adapter.EnrollFactor*)s);
	}

	internal unsafe static galdezo.mfa.adapter.UserSID* bdt(galdezo.mfa.adapter.UserSID* s)
	{
		// The UserSID is handed to axh as a std.cz at the same address, and the same pointer is
		// returned for chaining.
		axh((std.cz*)s);
		return s;
	}

	internal static galdezo.mfa.adapter.BluetoothDeviceType ToNativeBluetoothDeviceType(GALDEZO.MFA.Adapter.BluetoothDeviceType type)
	{
		// Managed Normal becomes native 1 and LowEnergy becomes native 2. Any other managed value
		// becomes native 0.
		if (type != GALDEZO.MFA.Adapter.BluetoothDeviceType.Normal)
		{
			int s;
			if (type == GALDEZO.MFA.Adapter.BluetoothDeviceType.LowEnergy)
			{
				s = 2;
			}
			else
			{
				s = 0;
			}
			return (galdezo.mfa.adapter.BluetoothDeviceType)s;
		}
		return (galdezo.mfa.adapter.BluetoothDeviceType)1;
	}

	internal unsafe static void* EnrollBluetoothFactorPtrDelete(std.EnrollBluetoothFactorPtr* s, uint A_0)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
		if ((A_0 & 1u) != 0)
		{
			delete(s, 8u);
		}
		return s;
	}

	internal unsafe static void EnrollBluetoothFactorPtrRelease(std.EnrollBluetoothFactorPtr* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	internal unsafe static byte* buc(std.qt* s, uint _Pos)
	{
		// Adds _Pos bytes to the base address with no bounds check, so for example _Pos 3 returns
		// s + 3.
		return (_Pos + (byte*)s);
	}

	internal unsafe static uint bud(std.qt* s)
	{
		// Returns 6 whatever s holds.
		return 6u;
	}

	internal unsafe static void ByteVectorDestroy(std.oe* s)
	{
		// Destroying the vector is left entirely to bnr. Unlike ByteVectorDelete, the vector's own
		// 12 bytes are not freed.
		bnr(s);
	}

	internal unsafe static std.oe* ByteVectorConstruct(std.oe* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)((byte*)s + 8) = 0;
		return s;
	}

	internal unsafe static void EnrollBluetoothFactorPtrBaseRelease(std.EnrollBluetoothFactorPtrBase* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	internal unsafe static std.ok* buh(std.ok* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)((byte*)s + 8) = 0;
		return s;
	}

	internal unsafe static std.EnrollBluetoothFactorPtr* EnrollBluetoothFactorPtrConstruct(std.EnrollBluetoothFactorPtr* s, galdezo.mfa.adapter.EnrollBluetoothFactor* _Px)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		var t = default(std.cf);
		// The zeroed slot, the object pointer and a default std.cf go to buo.
		buo(s, _Px, t);
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.EnrollBluetoothFactor* EnrollBluetoothFactorPtrGet(std.EnrollBluetoothFactorPtr* s)
	{
		return (galdezo.mfa.adapter.EnrollBluetoothFactor*)(*(int*)s);
	}

	internal unsafe static std.bk* EnrollBluetoothFactorPtrConvert(std.bk* s, std.EnrollBluetoothFactorPtr* _Other)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		bup((std.er*)s, _Other);
		return s;
	}

	internal unsafe static std.oo* bul(std.oo* s, std._Zero_then_variadic_args_t A_0)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)((byte*)s + 8) = 0;
		return s;
	}

	internal unsafe static std.EnrollBluetoothFactorPtrBase* EnrollBluetoothFactorPtrBaseConstruct(std.EnrollBluetoothFactorPtrBase* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.EnrollBluetoothFactor* EnrollBluetoothFactorPtrBaseGet(std.EnrollBluetoothFactorPtrBase* s)
	{
		return (galdezo.mfa.adapter.EnrollBluetoothFactor*)(*(int*)s);
	}

	internal unsafe static void EnrollBluetoothFactorRefCountDestroy(std.EnrollBluetoothFactorRefCount* s)
	{
	}

	/// <summary>
	/// Overwrites both words without releasing the previous control block.
	/// </summary>
	internal unsafe static void EnrollBluetoothFactorPtrSetPtrRep(std.EnrollBluetoothFactorPtr* s, galdezo.mfa.adapter.EnrollBluetoothFactor* _Px, std._Ref_count_base* _Rx)
	{
		*(int*)s = (int)_Px;
		*(int*)((byte*)s + 4) = (int)_Rx;
	}

	internal unsafe static void EnrollBluetoothFactorPtrBaseSetPtrRep(std.EnrollBluetoothFactorPtrBase* s, galdezo.mfa.adapter.EnrollBluetoothFactor* _Other_ptr, std._Ref_count_base* _Other_rep)
	{
		*(int*)s = (int)_Other_ptr;
		*(int*)((byte*)s + 4) = (int)_Other_rep;
	}

	internal unsafe static void EnrollBluetoothFactorPtrSetPtrRepAndEnableShared(std.EnrollBluetoothFactorPtr* _This, galdezo.mfa.adapter.EnrollBluetoothFactor* _Ptr)
	{
	}

	internal unsafe static void EnrollBluetoothFactorPtrEnableShared(std.EnrollBluetoothFactorPtr* A_0, galdezo.mfa.adapter.EnrollBluetoothFactor* A_1, std.cf A_2)
	{
	}

	/// <summary>
	/// The native enrollment status sits at offset 76 of EnrollFactor. Its result is meant for
	/// ToManagedEnrollmentStatus.
	/// </summary>
	internal unsafe static galdezo.mfa.adapter.FactorEnrollmentStatus EnrollFactorStatus(galdezo.mfa.adapter.EnrollFactor* s)
	{
		// Read as a 32-bit value at offset 76, so any number can come back. Values outside 1 to 5
		// turn into Unknown in ToManagedEnrollmentStatus.
		return (galdezo.mfa.adapter.FactorEnrollmentStatus)(*(int*)((byte*)s + 76));
	}

	internal unsafe static void* EnrollFactorPtrDelete(std.EnrollFactorPtr* s, uint A_0)
	{
		// The same release-then-optional-free steps as CheckFactorEnrollmentPtrDelete, for an
		// EnrollFactor slot.
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
		if ((A_0 & 1u) != 0)
		{
			delete(s, 8u);
		}
		return s;
	}

	internal unsafe static void* ByteVectorDelete(std.oe* s, uint A_0)
	{
		// bnr runs first, and the 12-byte vector object is freed afterward only when bit 0 of A_0
		// is set.
		bnr(s);
		if ((A_0 & 1u) != 0)
		{
			delete(s, 12u);
		}
		return s;
	}

	internal unsafe static void EnrollFactorPtrRelease(std.EnrollFactorPtr* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	internal unsafe static std.w.__l2.rh* bvf(std.w.__l2.rh* s, std.oe* _This)
	{
		*(int*)s = (int)_This;
		return s;
	}

	internal unsafe static void EnrollFactorPtrBaseRelease(std.EnrollFactorPtrBase* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	internal unsafe static std.EnrollFactorPtr* EnrollFactorPtrConstruct(std.EnrollFactorPtr* s, galdezo.mfa.adapter.EnrollFactor* _Px)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		var t = default(std.cf);
		// The zeroed slot, the object pointer and a default std.cf go to bvs.
		bvs(s, _Px, t);
		return s;
	}

	internal unsafe static std.bk* EnrollFactorPtrConvert(std.bk* s, std.EnrollFactorPtr* _Other)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		bvt((std.er*)s, _Other);
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.EnrollFactor* EnrollFactorPtrGet(std.EnrollFactorPtr* s)
	{
		return (galdezo.mfa.adapter.EnrollFactor*)(*(int*)s);
	}

	internal unsafe static std.EnrollFactorPtrBase* EnrollFactorPtrBaseConstruct(std.EnrollFactorPtrBase* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.EnrollFactor* EnrollFactorPtrBaseGet(std.EnrollFactorPtrBase* s)
	{
		return (galdezo.mfa.adapter.EnrollFactor*)(*(int*)s);
	}

	/// <summary>
	/// The body is empty, so both byte pointers are ignored.
	/// </summary>
	internal unsafe static void bvn(std.oe* s, byte* A_0, byte* A_1)
	{
	}

	internal unsafe static uint ByteVectorCalculateGrowth(std.oe* s, uint _Newsize)
	{
		// t is the current capacity in bytes, end of capacity (offset 8) minus begin (offset 0),
		// and s2 is half of it.
		uint t = (uint)(*(int*)((byte*)s + 8) - *(int*)s);
		uint s2 = t >> 1;
		// If adding half again would pass 2147483647, growth falls back to exactly the requested
		// size rather than overflowing.
		if (t > 2147483647u - s2)
		{
			return _Newsize;
		}
		// With capacity 10, s2 is 5 and s3 is 15. A request for 12 returns 15, and a request for
		// 20 returns 20, because the larger of the grown capacity and the request wins. From an
		// empty vector s3 is 0, so the request itself is returned.
		uint s3 = s2 + t;
		return (uint)((s3 >= _Newsize) ? s3 : _Newsize);
	}

	internal unsafe static void bvq(std.oe* s, byte* _First, byte* _Last, byte* _Dest)
	{
		// The copy is passed to bvu with the vector viewed as std.of. bvr does the same and
		// ignores its tag argument.
		bvu(_First, _Last, _Dest, (std.of*)s);
	}

	internal unsafe static void bvr(std.oe* s, byte* _First, byte* _Last, byte* _Dest, std.bq __unnamed003)
	{
		bvu(_First, _Last, _Dest, (std.of*)s);
	}

	internal unsafe static int bvv(byte** _First, byte** _Last)
	{
		// Returns the byte distance between the two pointer words, which is negative when _Last is
		// below _First.
		return *(int*)_Last - *(int*)_First;
	}

	internal unsafe static void EnrollFactorRefCountDestroy(std.EnrollFactorRefCount* s)
	{
	}

	/// <summary>
	/// Stores the object and control-block words directly, with no reference-count change.
	/// </summary>
	internal unsafe static void EnrollFactorPtrSetPtrRep(std.EnrollFactorPtr* s, galdezo.mfa.adapter.EnrollFactor* _Px, std._Ref_count_base* _Rx)
	{
		*(int*)s = (int)_Px;
		*(int*)((byte*)s + 4) = (int)_Rx;
	}

	internal unsafe static byte* bwc(byte* _Ptr)
	{
		// Returns the pointer unchanged.
		return _Ptr;
	}

	internal unsafe static byte* bwd(byte* _Src, int __unnamed001)
	{
		// Returns _Src unchanged and ignores the integer argument.
		return _Src;
	}

	internal unsafe static byte* bwf(byte* _First, byte* _Last, byte* _Dest, std.of* __unnamed003, std._Really_trivial_ptr_iterator_tag __unnamed004, std.bq __unnamed005)
	{
		// The byte count is _Last minus _First. memmove allows source and destination to overlap,
		// and an empty range copies nothing and returns _Dest. The allocator and tag arguments are
		// not read.
		uint s = (uint)(int)(_Last - _First);
		memmove(_Dest, _First, s);
		// The return points one past the last byte written, for example _Dest + 8 after copying 8
		// bytes.
		return _Dest + s;
	}

	internal unsafe static void bwg(byte** _It, byte* _UIt)
	{
		*(int*)_It = (int)_UIt;
	}

	internal unsafe static void EnrollFactorPtrBaseSetPtrRep(std.EnrollFactorPtrBase* s, galdezo.mfa.adapter.EnrollFactor* _Other_ptr, std._Ref_count_base* _Other_rep)
	{
		*(int*)s = (int)_Other_ptr;
		*(int*)((byte*)s + 4) = (int)_Other_rep;
	}

	internal unsafe static void EnrollFactorPtrSetPtrRepAndEnableShared(std.EnrollFactorPtr* _This, galdezo.mfa.adapter.EnrollFactor* _Ptr)
	{
	}

	/// <summary>
	/// The same overlap-tolerant memmove copy as bwf, returning the end of the written range.
	/// </summary>
	internal unsafe static byte* bwj(byte* _First, byte* _Last, byte* _Dest)
	{
		uint s = (uint)(int)(_Last - _First);
		memmove(_Dest, _First, s);
		return _Dest + s;
	}

	internal unsafe static void EnrollFactorPtrEnableShared(std.EnrollFactorPtr* A_0, galdezo.mfa.adapter.EnrollFactor* A_1, std.cf A_2)
	{
	}

	internal unsafe static void* EnrollPtdFactorPtrDelete(std.EnrollPtdFactorPtr* s, uint A_0)
	{
		// The same release-then-optional-free steps as CheckFactorEnrollmentPtrDelete, for an
		// EnrollPtdFactor slot.
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
		if ((A_0 & 1u) != 0)
		{
			delete(s, 8u);
		}
		return s;
	}

	internal unsafe static void EnrollPtdFactorPtrRelease(std.EnrollPtdFactorPtr* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	internal unsafe static void EnrollPtdFactorPtrBaseRelease(std.EnrollPtdFactorPtrBase* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	internal unsafe static std.EnrollPtdFactorPtr* EnrollPtdFactorPtrConstruct(std.EnrollPtdFactorPtr* s, galdezo.mfa.adapter.EnrollPtdFactor* _Px)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		var t = default(std.cf);
		// The zeroed slot, the object pointer and a default std.cf go to bwt.
		bwt(s, _Px, t);
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.EnrollPtdFactor* EnrollPtdFactorPtrGet(std.EnrollPtdFactorPtr* s)
	{
		return (galdezo.mfa.adapter.EnrollPtdFactor*)(*(int*)s);
	}

	internal unsafe static std.bk* EnrollPtdFactorPtrConvert(std.bk* s, std.EnrollPtdFactorPtr* _Other)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		bwu((std.er*)s, _Other);
		return s;
	}

	internal unsafe static std.EnrollPtdFactorPtrBase* EnrollPtdFactorPtrBaseConstruct(std.EnrollPtdFactorPtrBase* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.EnrollPtdFactor* EnrollPtdFactorPtrBaseGet(std.EnrollPtdFactorPtrBase* s)
	{
		return (galdezo.mfa.adapter.EnrollPtdFactor*)(*(int*)s);
	}

	internal unsafe static void EnrollPtdFactorRefCountDestroy(std.EnrollPtdFactorRefCount* s)
	{
	}

	/// <summary>
	/// Overwrites both words without releasing the previous control block.
	/// </summary>
	internal unsafe static void EnrollPtdFactorPtrSetPtrRep(std.EnrollPtdFactorPtr* s, galdezo.mfa.adapter.EnrollPtdFactor* _Px, std._Ref_count_base* _Rx)
	{
		*(int*)s = (int)_Px;
		*(int*)((byte*)s + 4) = (int)_Rx;
	}

	internal unsafe static void EnrollPtdFactorPtrBaseSetPtrRep(std.EnrollPtdFactorPtrBase* s, galdezo.mfa.adapter.EnrollPtdFactor* _Other_ptr, std._Ref_count_base* _Other_rep)
	{
		*(int*)s = (int)_Other_ptr;
		*(int*)((byte*)s + 4) = (int)_Other_rep;
	}

	internal unsafe static void EnrollPtdFactorPtrSetPtrRepAndEnableShared(std.EnrollPtdFactorPtr* _This, galdezo.mfa.adapter.EnrollPtdFactor* _Ptr)
	{
	}

	internal unsafe static void EnrollPtdFactorPtrEnableShared(std.EnrollPtdFactorPtr* A_0, galdezo.mfa.adapter.EnrollPtdFactor* A_1, std.cf A_2)
	{
	}

	internal unsafe static void* FactorsDataActionPtrDelete(std.FactorsDataActionPtr* s, uint A_0)
	{
		// The same release-then-optional-free steps as CheckFactorEnrollmentPtrDelete, for a
		// FactorsDataAction slot.
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
		if ((A_0 & 1u) != 0)
		{
			delete(s, 8u);
		}
		return s;
	}

	internal unsafe static void FactorsDataActionPtrRelease(std.FactorsDataActionPtr* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool bxo(std.ku* s, std.ku* _Right)
	{
		// Two iterators differ when their node words differ. The U1 marshalling returns the bool
		// as one byte. byc is the equality counterpart.
		return *(int*)s != *(int*)_Right;
	}

	internal unsafe static std.nd* bxq(std.mo* s)
	{
		// The first word holds a node pointer, and the value starts 16 bytes into that node. Nodes
		// are 64 bytes, as freed by cap and allocated by caa. byd and byx read the same offset.
		return (std.nd*)((byte*)(*(int*)s) + 16u);
	}

	internal unsafe static uint bxr(std.lw* s)
	{
		// Returns the word at offset 4 of std.lw.
		return (uint)(*(int*)((byte*)s + 4));
	}

	internal unsafe static std.mo* bxs(std.lw* s, std.mo* t)
	{
		*(int*)t = (int)(*(int*)s);
		return t;
	}

	internal unsafe static std.la* bxv(std.la* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)s = (int)bzt((std.mc*)s);
		return s;
	}

	internal unsafe static std.lb* bxw(std.ly* s, uint _Pos)
	{
		// Indexes a 12-byte element from the begin word with no bounds check, so _Pos 3 returns
		// begin + 36.
		return (std.lb*)((_Pos * 12) + (byte*)(*(int*)s));
	}

	internal unsafe static uint bxx(std.ly* s)
	{
		// The element count is (offset 4 − offset 0) / 12, so a 36-byte span gives 3. bzk uses
		// offset 8 instead and gives the capacity.
		return (uint)(*(int*)((byte*)s + 4) - *(int*)s) / 12u;
	}

	internal unsafe static void bxy(std.ly* s)
	{
		// Passes the whole vector to byr.
		byr(s);
	}

	internal unsafe static std.ly* bxz(std.ly* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)((byte*)s + 8) = 0;
		return s;
	}

	internal unsafe static std.nd* bya(std.nd* _Val)
	{
		return _Val;
	}

	internal unsafe static void FactorsDataActionPtrBaseRelease(std.FactorsDataActionPtrBase* s)
	{
		uint t = (uint)(*(int*)((byte*)s + 4));
		if (t != 0)
		{
			ReleaseRefCount(t);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool byc(std.ku* s, std.ku* _Right)
	{
		return *(int*)s == *(int*)_Right;
	}

	internal unsafe static std.mo* bxp(std.mo* s)
	{
		// Passes the iterator to bzp as a std.mz at the same address and returns it for chaining.
		// byw does the same for std.ku.
		bzp((std.mz*)s);
		return s;
	}

	internal unsafe static std.nd* byd(std.mo* s)
	{
		return (std.nd*)((byte*)(*(int*)s) + 16u);
	}

	internal unsafe static std.mo* bye(std.mo* s, std.mn* _Pnode, std.mm* _Plist)
	{
		*(int*)s = (int)_Pnode;
		return s;
	}

	internal unsafe static std.mn** byf(std.mm* s)
	{
		// Reads the first word of the list as a pointer to a node pointer.
		return (std.mn**)(*(int*)s);
	}

	internal unsafe static std.mw* byg(std.mw* s, std.mw* _Al)
	{
		return s;
	}

	internal unsafe static std.mm* byh(std.mc* s)
	{
		return (std.mm*)s;
	}

	internal unsafe static std.mm* dbq(std.mc* s)
	{
		return (std.mm*)s;
	}

	internal unsafe static std.mw* byi(std.mc* s)
	{
		return (std.mw*)s;
	}

	internal unsafe static void byj(std.mc* s)
	{
		// Frees the node whose address sits in the first word, through cap, as 64 bytes.
		cap((std.mw*)s, (std.mn*)(*(int*)s));
	}

	internal unsafe static std.lw* byl(std.lw* s, std.md* _Parg)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)s = (int)bzt((std.mc*)s);
		return s;
	}

	internal unsafe static std.mr* bym(std.mr* s, std.mr* _Al)
	{
		return s;
	}

	internal unsafe static std.lb** byn(std.mh* s)
	{
		// The word at offset 4 is returned as a pointer cell. dbs does the same, while byo and dbt
		// return offset 0 and bzf and dbz return offset 8.
		return (std.lb**)((byte*)s + 4);
	}

	internal unsafe static std.lb** dbs(std.mh* s)
	{
		return (std.lb**)((byte*)s + 4);
	}

	internal unsafe static std.lb** byo(std.mh* s)
	{
		return (std.lb**)s;
	}

	internal unsafe static std.lb** dbt(std.mh* s)
	{
		return (std.lb**)s;
	}

	internal unsafe static std.mr* byp(std.mh* s)
	{
		return (std.mr*)s;
	}

	internal unsafe static std.mh* byq(std.mh* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)((byte*)s + 8) = 0;
		return s;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool bys(std.ly* s, uint _Newcapacity)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)((byte*)s + 8) = 0;
		if (_Newcapacity == 0)
		{
			return false;
		}
		// 357913941 is the largest count whose size in 12-byte elements fits in a uint (357913941
		// × 12 = 4294967292), and larger requests call bzi.
		if (_Newcapacity > 357913941)
		{
			bzi();
		}
		// Begin and last both point at the new block, so the size is 0. End of capacity is begin
		// plus _Newcapacity × 12, for example begin + 60 for a capacity of 5.
		var t = bzm((std.mr*)s, _Newcapacity);
		*(int*)s = (int)t;
		*(int*)((byte*)s + 4) = (int)t;
		*(int*)((byte*)s + 8) = (int)((byte*)t + (_Newcapacity * 12));
		return true;
	}

	internal unsafe static std.mv* byt(std.mu* s)
	{
		return (std.mv*)s;
	}

	internal unsafe static std.mv* dbv(std.mu* s)
	{
		return (std.mv*)s;
	}

	internal unsafe static std.mm* byu(std.mv* s)
	{
		return (std.mm*)s;
	}

	internal unsafe static std.mm* dbw(std.mv* s)
	{
		return (std.mm*)s;
	}

	internal unsafe static std.mw* byv(std.mv* s)
	{
		return (std.mw*)s;
	}

	internal unsafe static std.ku* byw(std.ku* s)
	{
		bzp((std.mz*)s);
		return s;
	}

	internal unsafe static std.nd* byx(std.ku* s)
	{
		return (std.nd*)((byte*)(*(int*)s) + 16u);
	}

	internal unsafe static std.ku* byy(std.ku* s, std.mn* _Pnode, std.mm* _Plist)
	{
		*(int*)s = (int)_Pnode;
		return s;
	}

	internal unsafe static std.md* byz(std.mc* s)
	{
		return (std.md*)s;
	}

	internal unsafe static void bza(std.mc* s, std.mn* _Pnode)
	{
		cap((std.mw*)s, _Pnode);
	}

	internal unsafe static std.mc* bzb(std.mc* s, std.md* _Parg)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)s = (int)bzt(s);
		return s;
	}

	internal unsafe static std.mr* bze(std.mx* s)
	{
		return (std.mr*)s;
	}

	internal unsafe static std.lb** bzf(std.mh* s)
	{
		return (std.lb**)((byte*)s + 8);
	}

	internal unsafe static std.my* bzg(std.mh* s)
	{
		return (std.my*)s;
	}

	internal unsafe static std.my* dca(std.mh* s)
	{
		return (std.my*)s;
	}

	internal unsafe static std.mr* dbu(std.mh* s)
	{
		return (std.mr*)s;
	}

	internal unsafe static void bzh(std.mh* s)
	{
	}

	internal unsafe static void bzj(std.ly* s, std.lb* _First, std.lb* _Last)
	{
		// Calls bfx on each 12-byte element from _First up to _Last. An empty range makes no
		// calls, and _Last must be reachable from _First in 12-byte steps. The vector argument s
		// is not read, and car is the same walk without it.
		var t = _First;
		if (_First != _Last)
		{
			do
			{
				bfx(t);
				t = (std.lb*)((byte*)t + 12);
			}
			while (t != _Last);
		}
	}

	internal unsafe static uint bzk(std.ly* s)
	{
		return (uint)(*(int*)((byte*)s + 8) - *(int*)s) / 12u;
	}

	internal unsafe static uint bzl(std.ly* s)
	{
		// Always returns the 12-byte overflow limit 357913941. bzx returns the same value.
		return 357913941u;
	}

	internal unsafe static std.lb* bzm(std.mr* s, uint _Count)
	{
		// Counts above 357913941 saturate to uint.MaxValue instead of wrapping, so the allocation
		// request stays at its largest size. For example, 400 elements gives 4800 bytes and goes
		// to AllocateAligned, while 100 elements gives 1200 bytes and goes to new.
		uint t = _Count * 12;
		if (_Count > 357913941)
		{
			t = uint.MaxValue;
		}
		void* x;
		// Requests of 4096 bytes or more go through AllocateAligned and smaller ones through new. A
		// zero byte count returns null without any allocation call.
		if (t >= 4096)
		{
			x = AllocateAligned(t);
		}
		else if (t != 0)
		{
			x = @new(t);
		}
		else
		{
			x = null;
		}
		return (std.lb*)x;
	}

	internal unsafe static std.md* bzo(std.mu* s)
	{
		return (std.md*)s;
	}

	internal unsafe static std.mz* bzq(std.mz* s, std.mn* _Pnode, std.mm* _Plist)
	{
		*(int*)s = (int)_Pnode;
		return s;
	}

	internal unsafe static std.mn** bzr(std.mm* s)
	{
		// Follows the list's first word to its head node and returns the cell 8 bytes into it. bzs
		// returns the cell at 4 bytes.
		return (std.mn**)((byte*)(*(int*)s) + 8u);
	}

	internal unsafe static std.mn** bzs(std.mm* s)
	{
		return (std.mn**)((byte*)(*(int*)s) + 4u);
	}

	internal unsafe static std.mw* dbr(std.mc* s)
	{
		return (std.mw*)s;
	}

	internal unsafe static void bzu(std.mc* s)
	{
		*(int*)s = (int)bzt(s);
	}

	internal unsafe static std.my* bzw(std.mx* s)
	{
		return (std.my*)s;
	}

	internal unsafe static std.my* dcb(std.mx* s)
	{
		return (std.my*)s;
	}

	internal unsafe static std.mr* dby(std.mx* s)
	{
		return (std.mr*)s;
	}

	internal unsafe static uint bzx(std.mr* A_0)
	{
		return 357913941u;
	}

	internal unsafe static std.lb** dbz(std.mh* s)
	{
		return (std.lb**)((byte*)s + 8);
	}

	internal unsafe static std.mw* dbx(std.mv* s)
	{
		return (std.mw*)s;
	}

	internal unsafe static std.mn* caa(std.mw* s, uint _Count)
	{
		// Nodes are 64 bytes. 67108863 is the largest count whose byte size fits in a uint, and
		// above it the size saturates to uint.MaxValue. 64 nodes is 4096 bytes and goes to
		// AllocateAligned, 63 nodes is 4032 bytes and goes to new, and 0 returns null.
		uint t = _Count * 64;
		if (_Count > 67108863)
		{
			t = uint.MaxValue;
		}
		void* x;
		if (t >= 4096)
		{
			x = AllocateAligned(t);
		}
		else if (t != 0)
		{
			x = @new(t);
		}
		else
		{
			x = null;
		}
		return (std.mn*)x;
	}

	internal unsafe static std.FactorsDataActionPtr* FactorsDataActionPtrConstruct(std.FactorsDataActionPtr* s, galdezo.mfa.adapter.FactorsDataAction* _Px)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		var t = default(std.cf);
		// The zeroed slot, the object pointer and a default std.cf go to cbg.
		cbg(s, _Px, t);
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.FactorsDataAction* FactorsDataActionPtrGet(std.FactorsDataActionPtr* s)
	{
		return (galdezo.mfa.adapter.FactorsDataAction*)(*(int*)s);
	}

	internal unsafe static std.mm* cai(std.mm* _Val)
	{
		return _Val;
	}

	internal unsafe static std.mh* cak(std.mh* s, std.mr* _Al)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)((byte*)s + 8) = 0;
		return s;
	}

	internal unsafe static std.lb* cal(std.ly* s, std.lb* _First, std.lb* _Last, std.lb* _Dest)
	{
		// The vector is passed to cbn as its allocator view, together with the source range and
		// the destination.
		return cbn(_First, _Last, _Dest, (std.mr*)s);
	}

	internal unsafe static std.nd* cam(std.nd* _Val)
	{
		return _Val;
	}

	internal unsafe static std.mx* cao(std.mx* s, std._Zero_then_variadic_args_t A_0)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)((byte*)s + 8) = 0;
		return s;
	}

	internal unsafe static void cap(std.mw* _Al, std.mn* _Ptr)
	{
		// Every node is freed as exactly 64 bytes, matching caa. The allocator argument is not
		// read.
		void* s = _Ptr;
		delete(s, 64u);
	}

	internal unsafe static std.mu* caq(std.mu* s, std._One_then_variadic_args_t __unnamed000, std.md* _Val1, std._Zero_then_variadic_args_t* t)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		return s;
	}

	internal unsafe static void car(std.lb* _First, std.lb* _Last, std.mr* _Al)
	{
		var t = _First;
		if (_First != _Last)
		{
			do
			{
				bfx(t);
				t = (std.lb*)((byte*)t + 12);
			}
			while (t != _Last);
		}
	}

	internal static uint cas(uint _Count)
	{
		// Same saturated byte count as bzm. For example, 10 elements gives 120, and any count
		// above 357913941 gives uint.MaxValue.
		var t = _Count * 12;
		uint s;
		if (357913941u >= _Count)
		{
			s = t;
		}
		else
		{
			s = uint.MaxValue;
		}
		return s;
	}

	internal unsafe static std.mn** cat(std.mn** _Val)
	{
		return _Val;
	}

	internal unsafe static void cau(std.mw* __unnamed000, std.mn** _Ptr, std.mn** t)
	{
		*(int*)_Ptr = *(int*)t;
	}

	internal unsafe static void caw(sbyte* _Left, sbyte* _Right)
	{
		// Swaps the two bytes through a temporary.
		var t = *_Left;
		*_Left = *_Right;
		*_Right = t;
	}

	internal static uint cax(uint _Count)
	{
		// Same saturation as caa for 64-byte nodes. For example, 2 nodes gives 128, and a count
		// above 67108863 gives uint.MaxValue.
		var t = _Count * 64;
		uint s;
		if (67108863u >= _Count)
		{
			s = t;
		}
		else
		{
			s = uint.MaxValue;
		}
		return s;
	}

	internal unsafe static std.FactorsDataActionPtrBase* FactorsDataActionPtrBaseConstruct(std.FactorsDataActionPtrBase* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		return s;
	}

	internal unsafe static galdezo.mfa.adapter.FactorsDataAction* FactorsDataActionPtrBaseGet(std.FactorsDataActionPtrBase* s)
	{
		return (galdezo.mfa.adapter.FactorsDataAction*)(*(int*)s);
	}

	internal unsafe static std.md* cbd(std.lw* s, std.md* t)
	{
		// Returns t and ignores s.
		return t;
	}

	internal unsafe static std.my* cbe(std.my* s)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)((byte*)s + 8) = 0;
		return s;
	}

	internal unsafe static std.mr* cbf(std.mr* s)
	{
		return s;
	}

	internal unsafe static std.mw* cbi(std.mw* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.mc* cbj(std.mc* s, std.md* _Parg, std.mw* _Al)
	{
		*(int*)s = 0;
		*(int*)((byte*)s + 4) = 0;
		*(int*)s = (int)bzt(s);
		return s;
	}

	internal unsafe static std.lb* cbk(std.lb* _Ptr)
	{
		// Returns the pointer unchanged. cbl and cbi do the same for allocator pointers.
		return _Ptr;
	}

	internal unsafe static std.mr* cbl(std.mr* _Arg)
	{
		return _Arg;
	}
}
