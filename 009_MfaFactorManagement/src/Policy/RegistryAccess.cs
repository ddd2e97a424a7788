/*
 * Reads policy settings from HKEY_LOCAL_MACHINE under two roots named by assembly attributes.
 * Typed settings each sit in their own subkey with a string Type tag and a REG_SZ Value, and
 * GetValue checks both before GetBoolValue or GetIntValue parse the text. GetNormalBoolValue
 * instead reads a named string directly from the client root. Rejected data is reported as
 * PolicyAccessException.
 */
using Microsoft.Win32;
using System;
using System.Reflection;
namespace MfaFactorManagement.Policy
{
	public class RegistryAccess : IRegistryAccess
	{
		private readonly string MFAB_BASE_KEY;
		private readonly string MFAB_CLIENTBASE_KEY;

		public RegistryAccess()
		{
			// Both attributes must be on the executing assembly; if one is missing, the lookup
			// returns null and the property access throws.
			MFAB_BASE_KEY = ((AssemblyRegPolicyRootAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyRegPolicyRootAttribute), inherit: false)).RegPolicyRoot;
			MFAB_CLIENTBASE_KEY = ((AssemblyRegClientRootAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyRegClientRootAttribute), inherit: false)).RegClientRoot;
		}

		private string GetValue(string key, string storageType)
		{
			var registryKey = Registry.LocalMachine.OpenSubKey(key);
			if (registryKey == null)
			{
				throw new PolicyAccessException("Registry key " + key + " does not exist");
			}
			var value = registryKey.GetValue("Type");
			if (!(value is string))
			{
				throw new PolicyAccessException("Registry value " + key + "\\Type is not a string value");
			}
			// The tag must equal storageType, such as "STORAGE_TYPE_BOOL", with matching case, so
			// a setting stored under another type is rejected even if its Value would parse.
			if (((string)value).CompareTo(storageType) != 0)
			{
				throw new PolicyAccessException("Registry key " + key + " is not the correct type (" + storageType + " expected)");
			}
			var value2 = registryKey.GetValue("Value");
			if (value2 == null)
			{
				throw new PolicyAccessException("Registry key " + key + ": value not found");
			}
			if (!(value2 is string))
			{
				throw new PolicyAccessException("Registry value " + key + "\\Value is not a REG_SZ value");
			}
			return (string)value2;
		}

		public bool GetBoolValue(string keyName)
		{
			var text = MFAB_BASE_KEY + "\\" + keyName;
			var value = GetValue(text, "STORAGE_TYPE_BOOL");
			// Only the exact texts "True" and "False" are accepted, so "true" or "1" falls through
			// to the exception.
			if (value.CompareTo(bool.TrueString) == 0)
			{
				return true;
			}
			if (value.CompareTo(bool.FalseString) == 0)
			{
				return false;
			}
			throw new PolicyAccessException("Registry value " + text + "\\Value is not \"True\" or \"False\"");
		}

		public int GetIntValue(string keyName, bool useClientBase = false)
		{
			var text = (useClientBase ? MFAB_CLIENTBASE_KEY : MFAB_BASE_KEY) + "\\" + keyName;
			var value = GetValue(text, "STORAGE_TYPE_INT");
			try
			{
				return int.Parse(value);
			}
			catch
			{
				// Any parse failure, such as "abc" or "3000000000" (which overflows int), becomes
				// a PolicyAccessException and the original exception is dropped.
				throw new PolicyAccessException("Cannot convert the value in registry key " + text + " to an integer");
			}
		}

		public bool GetNormalBoolValue(string keyName)
		{
			var registryKey = Registry.LocalMachine.OpenSubKey(MFAB_CLIENTBASE_KEY);
			if (registryKey == null)
			{
				throw new PolicyAccessException("Registry key " + MFAB_CLIENTBASE_KEY + " does not exist");
			}
			// Here the value sits directly on the client root with no Type/Value subkey, and a
			// missing value or a non-string kind such as REG_DWORD gives null.
			var text = registryKey.GetValue(keyName) as string;
			if (text == null)
			{
				throw new PolicyAccessException("Registry value " + keyName + " is not a string value or is empty");
			}
			if (text.CompareTo(bool.TrueString) == 0)
			{
				return true;
			}
			if (text.CompareTo(bool.FalseString) == 0)
			{
				return false;
			}
			throw new PolicyAccessException("Registry value " + keyName + "\\Value is not \"True\" or \"False\"");
		}
	}
}
