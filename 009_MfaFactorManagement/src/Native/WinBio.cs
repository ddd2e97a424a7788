/*
 * Declares the Windows Biometric Framework calls in Winbio.dll, with enums and structs whose
 * values and field order mirror the native definitions. It also declares the extern entry points
 * for sessions, focus, unit enumeration and template deletion. A caller opens a session to get a
 * handle, passes it to WinBioDeleteTemplate or WinBioCancel, and releases it with
 * WinBioCloseSession. Each native call returns an HRESULT as a uint, where 0 means success,
 * instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace MfaFactorManagement.Native
{
	public class WinBio
	{
		/// <summary>
		/// Two ints in native order; ToString renders Major 1, Minor 2 as "1.2".
		/// </summary>
		public struct WINBIO_VERSION
		{
			public int MajorVersion;
			public int MinorVersion;
			public override string ToString()
			{
				return string.Format("{0}.{1}", MajorVersion, MinorVersion);
			}
		}

		public enum WINBIO_BIOMETRIC_SENSOR_SUBTYPE : uint
		{
			WINBIO_FP_SENSOR_SUBTYPE_TOUCH = 2u,
			WINBIO_FP_SENSOR_SUBTYPE_SWIPE = 1u,
			WINBIO_SENSOR_SUBTYPE_UNKNOWN = 0u
		}

		public enum WINBIO_BIOMETRIC_SUBTYPE : byte
		{
			WINBIO_SUBTYPE_NO_INFORMATION = 0,
			/// <summary>
			/// NO_INFORMATION and this member both equal 0, so converting 0 back to a name may
			/// yield either one.
			/// </summary>
			WINBIO_ANSI_381_POS_UNKNOWN = 0,
			WINBIO_ANSI_381_POS_RH_THUMB = 1,
			WINBIO_ANSI_381_POS_RH_INDEX_FINGER = 2,
			WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER = 3,
			WINBIO_ANSI_381_POS_RH_RING_FINGER = 4,
			WINBIO_ANSI_381_POS_RH_LITTLE_FINGER = 5,
			WINBIO_ANSI_381_POS_LH_THUMB = 6,
			WINBIO_ANSI_381_POS_LH_INDEX_FINGER = 7,
			WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER = 8,
			WINBIO_ANSI_381_POS_LH_RING_FINGER = 9,
			WINBIO_ANSI_381_POS_LH_LITTLE_FINGER = 10,
			WINBIO_ANSI_381_POS_RH_FOUR_FINGERS = 13,
			WINBIO_ANSI_381_POS_LH_FOUR_FINGERS = 14,
			WINBIO_ANSI_381_POS_TWO_THUMBS = 15,
			WINBIO_ANSI_381_POS_UNKNOWN_PALM = 20,
			WINBIO_ANSI_381_POS_RH_FULL_PALM = 21,
			WINBIO_ANSI_381_POS_RH_WRITERS_PALM = 22,
			WINBIO_ANSI_381_POS_LH_FULL_PALM = 23,
			WINBIO_ANSI_381_POS_LH_WRITERS_PALM = 24,
			WINBIO_ANSI_381_POS_RH_LOWER_PALM = 25,
			WINBIO_ANSI_381_POS_RH_UPPER_PALM = 26,
			WINBIO_ANSI_381_POS_LH_LOWER_PALM = 27,
			WINBIO_ANSI_381_POS_LH_UPPER_PALM = 28,
			WINBIO_ANSI_381_POS_RH_OTHER = 29,
			WINBIO_ANSI_381_POS_LH_OTHER = 30,
			WINBIO_ANSI_381_POS_RH_INTERDIGITAL = 31,
			WINBIO_ANSI_381_POS_RH_THENAR = 32,
			WINBIO_ANSI_381_POS_RH_HYPOTHENAR = 33,
			WINBIO_ANSI_381_POS_LH_INTERDIGITAL = 34,
			WINBIO_ANSI_381_POS_LH_THENAR = 35,
			WINBIO_ANSI_381_POS_LH_HYPOTHENAR = 36,
			WINBIO_SUBTYPE_ANY = 255
		}

		/// <summary>
		/// The marshaller embeds a fixed inline buffer of 256 UTF-16 characters (512 bytes), so a
		/// longer string is cut to fit along with its terminator.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WINBIO_STRING
		{
			private const int WINBIO_MAX_STRING_LEN = 256;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string Value;
		}

		/// <summary>
		/// Fields are marshalled in declaration order, so their order and types must stay as they
		/// are for each entry to line up with the native unit schema array.
		/// </summary>
		public struct WINBIO_UNIT_SCHEMA
		{
			public uint UnitId;
			public WINBIO_POOL_TYPE PoolType;
			public WINBIO_BIOMETRIC_TYPE BiometricFactor;
			public WINBIO_BIOMETRIC_SENSOR_SUBTYPE SensorSubType;
			public WINBIO_CAPABILITIES Capabilities;
			public WINBIO_STRING DeviceInstanceId;
			public WINBIO_STRING Description;
			public WINBIO_STRING Manufacturer;
			public WINBIO_STRING Model;
			public WINBIO_STRING SerialNumber;
			public WINBIO_VERSION FirmwareVersion;
		}

		public enum WINBIO_BIOMETRIC_TYPE : uint
		{
			WINBIO_TYPE_MULTIPLE = 1u,
			WINBIO_TYPE_FACIAL_FEATURES = 2u,
			WINBIO_TYPE_VOICE = 4u,
			WINBIO_TYPE_FINGERPRINT = 8u,
			WINBIO_TYPE_IRIS = 0x10u,
			WINBIO_TYPE_RETINA = 0x20u,
			WINBIO_TYPE_HAND_GEOMETRY = 0x40u,
			WINBIO_TYPE_SIGNATURE_DYNAMICS = 0x80u,
			WINBIO_TYPE_KEYSTROKE_DYNAMICS = 0x100u,
			WINBIO_TYPE_LIP_MOVEMENT = 0x200u,
			WINBIO_TYPE_THERMAL_FACE_IMAGE = 0x400u,
			WINBIO_TYPE_THERMAL_HAND_IMAGE = 0x800u,
			WINBIO_TYPE_GAIT = 0x1000u,
			WINBIO_TYPE_SCENT = 0x2000u,
			WINBIO_TYPE_DNA = 0x4000u,
			WINBIO_TYPE_EAR_SHAPE = 0x8000u,
			WINBIO_TYPE_FINGER_GEOMETRY = 0x10000u,
			WINBIO_TYPE_PALM_PRINT = 0x20000u,
			WINBIO_TYPE_VEIN_PATTERN = 0x40000u,
			WINBIO_TYPE_FOOT_PRINT = 0x80000u,
			WINBIO_TYPE_OTHER = 0x40000000u,
			WINBIO_TYPE_PASSWORD = 0x80000000u,
			/// <summary>
			/// Every other member is a single bit, but ANY is 0xC0FFFFFF, which is OTHER | PASSWORD
			/// plus every bit up to 0x800000, so it covers all the types above.
			/// </summary>
			WINBIO_TYPE_ANY = 0xC0FFFFFFu
		}

		public enum WINBIO_CAPABILITIES : uint
		{
			WINBIO_CAPABILITY_SENSOR = 1u,
			WINBIO_CAPABILITY_MATCHING = 2u,
			WINBIO_CAPABILITY_DATABASE = 4u,
			WINBIO_CAPABILITY_PROCESSING = 8u,
			WINBIO_CAPABILITY_ENCRYPTION = 0x10u,
			WINBIO_CAPABILITY_NAVIGATION = 0x20u,
			WINBIO_CAPABILITY_INDICATOR = 0x40u
		}

		public enum WINBIO_DATABASE_ID : int
		{
			WINBIO_DB_DEFAULT = 1,
			WINBIO_DB_BOOTSTRAP = 2,
			WINBIO_DB_ONCHIP = 3
		}

		/// <summary>
		/// Values are the implicit 0, 1 and 2, so reordering or inserting members changes what is
		/// sent to the native API.
		/// </summary>
		public enum WINBIO_POOL_TYPE : uint
		{
			WINBIO_POOL_UNKNOWN,
			WINBIO_POOL_SYSTEM,
			WINBIO_POOL_PRIVATE
		}

		/// <summary>
		/// DEFAULT, BASIC and ADVANCED sit at 0, 0x10000 and 0x20000, while RAW and MAINTENANCE use
		/// the low bits, so a value from one group can be ORed with one from the other.
		/// </summary>
		public enum WINBIO_SESSION_FLAGS : uint
		{
			WINBIO_FLAG_DEFAULT = 0u,
			WINBIO_FLAG_BASIC = 0x10000u,
			WINBIO_FLAG_ADVANCED = 0x20000u,
			WINBIO_FLAG_RAW = 1u,
			WINBIO_FLAG_MAINTENANCE = 2u
		}

		/// <summary>
		/// SessionHandle is written only on success and must later be passed to WinBioCloseSession.
		/// </summary>
		[DllImport("Winbio.dll", EntryPoint = "WinBioOpenSession", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint WinBioOpenSession(WINBIO_BIOMETRIC_TYPE Factor, WINBIO_POOL_TYPE PoolType, WINBIO_SESSION_FLAGS Flags, IntPtr UnitArray, int UnitCount, WINBIO_DATABASE_ID DatabaseId, ref IntPtr SessionHandle);

		/// <summary>
		/// Focus calls take no session handle; pair each successful acquire with
		/// WinBioReleaseFocus.
		/// </summary>
		[DllImport("Winbio.dll", EntryPoint = "WinBioAcquireFocus", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint WinBioAcquireFocus();

		/// <summary>
		/// Identity must point to unmanaged memory holding the layout produced by
		/// WinBioIdentity.GetBytes.
		/// </summary>
		[DllImport("Winbio.dll", EntryPoint = "WinBioDeleteTemplate", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint WinBioDeleteTemplate(IntPtr SessionHandle, uint UnitId, IntPtr Identity, WINBIO_BIOMETRIC_SUBTYPE SubFactor);

		/// <summary>
		/// The native count is pointer-sized, so the int is widened into an IntPtr for the call and
		/// the written-back value is narrowed to int afterwards. On return, UnitSchemaArray points
		/// to UnitCount WINBIO_UNIT_SCHEMA entries.
		/// </summary>
		public static uint WinBioEnumBiometricUnits(WINBIO_BIOMETRIC_TYPE Factor, ref IntPtr UnitSchemaArray, ref int UnitCount)
		{
			IntPtr count = new IntPtr(UnitCount);
			uint result = WinBioEnumBiometricUnitsNative(Factor, ref UnitSchemaArray, ref count);
			UnitCount = (int)count.ToInt64();
			return result;
		}

		[DllImport("Winbio.dll", EntryPoint = "WinBioEnumBiometricUnits", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern uint WinBioEnumBiometricUnitsNative(WINBIO_BIOMETRIC_TYPE Factor, ref IntPtr UnitSchemaArray, ref IntPtr UnitCount);

		[DllImport("Winbio.dll", EntryPoint = "WinBioCancel", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint WinBioCancel(IntPtr SessionHandle);

		[DllImport("Winbio.dll", EntryPoint = "WinBioCloseSession", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint WinBioCloseSession(IntPtr SessionHandle);

		[DllImport("Winbio.dll", EntryPoint = "WinBioReleaseFocus", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint WinBioReleaseFocus();
	}
}
