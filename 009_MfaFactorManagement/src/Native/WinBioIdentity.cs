/*
 * Converts an account SID to and from the flat byte form of a biometric identity: a 32-bit type
 * tag, a 32-bit SID length, then the SID bytes, in a fixed buffer of Size bytes. Only the
 * AccountSid type is handled, and any other type throws NotSupportedException.
 */
using System;
using System.IO;
using System.Security.Principal;

namespace MfaFactorManagement.Native
{
	public class WinBioIdentity
	{
		public enum WINBIO_IDENTITY_TYPE
		{
			Null,
			Wildcard,
			TemplateGuid,
			AccountSid
		}

		public const int Size = 76;

		private WINBIO_IDENTITY_TYPE _type;

		private int AccountSidSize;

		private SecurityIdentifier AccountSid;

		public WinBioIdentity(SecurityIdentifier sid)
		{
			// The SID is rebuilt from its string form, so this object holds its own
			// SecurityIdentifier instance.
			AccountSid = new SecurityIdentifier(sid.ToString());
			AccountSidSize = AccountSid.BinaryLength;
			_type = WINBIO_IDENTITY_TYPE.AccountSid;
		}

		public void FromBytes(byte[] bytes)
		{
			using (var stream = new MemoryStream(bytes, writable: false))
			{
				using (var binaryReader = new BinaryReader(stream))
				{
					_type = (WINBIO_IDENTITY_TYPE)binaryReader.ReadInt32();
					switch (_type)
					{
					case WINBIO_IDENTITY_TYPE.AccountSid:
						AccountSidSize = binaryReader.ReadInt32();
						AccountSid = new SecurityIdentifier(binaryReader.ReadBytes(AccountSidSize), 0);
						break;
					default:
						throw new NotSupportedException();
					}
				}
			}
		}

		public byte[] GetBytes()
		{
			var array = new byte[Size];
			using (var output = new MemoryStream(array, writable: true))
			{
				using (var binaryWriter = new BinaryWriter(output))
				{
					binaryWriter.Write((int)_type);
					switch (_type)
					{
					case WINBIO_IDENTITY_TYPE.AccountSid:
						binaryWriter.Write(AccountSidSize);
						// For AccountSid (3), the tag fills bytes 0-3 and the length fills bytes
						// 4-7, so the SID is written straight into the array from offset 8. The
						// bytes after it stay zero.
						AccountSid.GetBinaryForm(array, (int)binaryWriter.BaseStream.Position);
						break;
					default:
						throw new NotSupportedException();
					}
				}
			}
			return array;
		}
	}
}
