namespace VelviVex
{
	using System;
	using System.Globalization;
	using System.Text;
	using Microsoft.Win32;
	using System.Security;
	using System.IO;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Abstract: Encapsulates values & calls into HKCU &lt;== HKLM
	/// </summary>
	public abstract class RegistryHelper
	{
		/// <summary>
		/// Single open HKCU key search sequence
		/// </summary>
		static RegistryKey[] licenceRegistrySearchSequence = new RegistryKey[] {
			Registry.CurrentUser,
			Registry.CurrentUser.OpenSubKey("Software\\Classes\\VirtualStore\\Machine"),
			// drop back to local machine
            Registry.LocalMachine,
		};

		/// <summary>
		/// Max sub-key path
		/// </summary>
		const int MaxSubKeyPathLen = 255;






		#region Name validation

		/// <summary>
		/// Make a registry value string <pre>candidateName</pre> valid;
		/// raises exception if <pre>candidateName</pre> is blank
		/// </summary>
		internal static string MakeValidName(string candidateName)
		{
			if (candidateName == null)
			{
				throw new ArgumentNullException(
					"candidateName",
					"Please provide a candidate for the registry value name.");
			}

			// The trim is used only for the blank check. Leading and trailing spaces are kept in
			// the name that is returned.
			if (candidateName.Trim().Length == 0)
			{
				throw new ArgumentException(
					"Please provide a non-blank candidate for the registry value name.",
					"candidateName");
			}

			// backslash and control characters => _
			StringBuilder valueName = new StringBuilder(candidateName.Length);
			foreach (char ch in candidateName)
			{
				// A backslash would be taken as a path separator and control characters cannot be
				// entered sensibly, so both become underscores. For example, "a\b" becomes "a_b".
				if (ch == '\\' || Char.IsControl(ch))
				{
					valueName.Append('_');
				}
				else
				{
					valueName.Append(ch);
				}
			}

			return valueName.ToString();
		}
		#endregion Name validation

		#region Public methods

		/// <summary>
		/// Get a value (using object) from the current user registry
		/// </summary>
		/// <param name="valueName"> registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <returns>retrieved value</returns>
		public static object GetValue(
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			// This overload always reads HKCU.
			return GetValue(Registry.CurrentUser, subKeyPath, valueName, libCallDepth);
		}

		/// <summary>
		/// Get a value (using object) from <pre>rootKey</pre>
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath"> registry relative path</param>
		/// <param name="rootKey">subKeyPath is relative to this e.g. <pre>Registry.LocalMachine</pre></param>
		/// <returns>retrieved value</returns>
		public static object GetValue(
			string valueName,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetValue(rootKey, subKeyPath, valueName, libCallDepth);
		}

		/// <summary>
		/// Get a string value from HKCU
		/// </summary>
		/// <param name="valueName">registry item name </param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <returns>retrieved value</returns>
		public static string GetString(
			string valueName,
			string subKeyPath,
			string defaultValue)
		{
			int libCallDepth = 1;
			return GetString(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get a string value from HKCU
		/// </summary>
		/// <param name="valueNames">acceptable registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <returns>retrieved value</returns>
		public static string GetString(
			string[] valueNames,
			string subKeyPath,
			string defaultValue)
		{
			int libCallDepth = 1;
			return GetString(valueNames, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get a string value
		/// </summary>
		/// <param name="valueName">registry item name </param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <param name="rootKey">subKeyPath is relative to this e.g. <pre>Registry.LocalMachine</pre></param>
		/// <returns>retrieved value</returns>
		public static string GetString(
			string valueName,
			string subKeyPath,
			string defaultValue,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetString(valueName, subKeyPath, defaultValue, rootKey, libCallDepth);
		}

		/// <summary>
		/// Get a string value
		/// </summary>
		/// <param name="valueNames">acceptable registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <param name="rootKey">subKeyPath is relative to this e.g. <pre>Registry.LocalMachine</pre></param>
		/// <returns>retrieved value</returns>
		public static string GetString(
			string[] valueNames,
			string subKeyPath,
			string defaultValue,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetString(valueNames, subKeyPath, defaultValue, rootKey, libCallDepth);
		}

		internal static string GetString(
			string valueName,
			string subKeyPath,
			string defaultValue,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			string retrievedValue = GetValue(rootKey, subKeyPath, valueName, libCallDepth) as string;

			// A value of any other kind, such as a DWORD or binary value, is not a string, so the
			// default is returned rather than converting it.
			return (retrievedValue != null) ? retrievedValue : defaultValue;
		}

		internal static string GetString(
			string[] valueNames,
			string subKeyPath,
			string defaultValue,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide a name for the registry string value to be retrieved");
			}

			string retrievedValue = GetValue(rootKey, subKeyPath, valueNames, libCallDepth) as string;

			return (retrievedValue != null) ? retrievedValue : defaultValue;
		}

		/// <summary>
		/// Set a string value in HKCU
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">location of the value e.g. <pre>hklm\subkey</pre></param>
		public static void SetString(
			string value,
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			SetString(
				value, valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Set a string value in HKCU
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueNames">registry item name</param>
		/// <param name="subKeyPath">location of the value e.g. <pre>hklm\subkey</pre></param>
		public static void SetString(
			string value,
			string[] valueNames,
			string subKeyPath)
		{
			int libCallDepth = 1;
			SetString(
				value, valueNames, subKeyPath,
				Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Set a string value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="rootKey">subKeyPath is relative to this e.g. <pre>Registry.LocalMachine</pre></param>
		public static void SetString(
			string value,
			string valueName,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			SetString(value, valueName, subKeyPath, rootKey, libCallDepth);
		}

		/// <summary>
		/// Set a string value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueNames">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="rootKey">subKeyPath is relative to this e.g. <pre>Registry.LocalMachine</pre></param>
		public static void SetString(
			string value,
			string[] valueNames,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			SetString(value, valueNames, subKeyPath, rootKey, libCallDepth);
		}

		internal static void SetString(
			string value,
			string valueName,
			string subKeyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			// A null string throws here, so the setters never reach the path in SetValueOK that
			// would delete the value.
			if (value == null)
			{
				throw new ArgumentNullException("value", "Cannot set a registry string value to null");
			}

			SetValueOK(rootKey, value, valueName, subKeyPath, RegistryValueKind.String, libCallDepth);
			return;
		}

		internal static void SetString(
			string value,
			string[] valueNames,
			string subKeyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			if (value == null)
			{
				throw new ArgumentNullException("value", "Cannot set a registry string value to null");
			}

			if (valueNames.Length == 0)
			{
				// This checks the string setter's name list, even though the message text refers
				// to a binary value.
				throw new ArgumentException("Please provide a name for the registry binary value to be set");
			}

			SetValueOK(rootKey, value, valueNames, subKeyPath, RegistryValueKind.String, libCallDepth);
		}


		/// <summary>
		/// Get a DateTime value from HKCU
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <returns>retrieved value</returns>
		public static DateTime GetDateTime(
			string valueName,
			string subKeyPath,
			DateTime defaultValue)
		{
			int libCallDepth = 1;
			return GetDateTime(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get a DateTime value
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <param name="rootKey">subkeyPath is relative to this</param>
		/// <returns>retrieved value</returns>
		internal static DateTime GetDateTime(
			string valueName,
			string subKeyPath,
			DateTime defaultValue,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			// The string is read with a null default so that a missing value and an unparsable
			// value both end with defaultValue.
			DateTime? value = StringToDateTime(GetString(valueName, subKeyPath, null, rootKey, libCallDepth), libCallDepth);
			return value.HasValue ? value.Value : defaultValue;
		}

		/// <summary>
		/// Set a DateTime value
		/// </summary>
		/// <param name="value">value to set </param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path to value</param>
		public static void SetDateTime(
			DateTime value,
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			RegistryKey rootKey = Registry.CurrentUser;
			SetString(
				DateTimeToString(value), valueName, subKeyPath, rootKey, libCallDepth);
		}

		/// <summary>
		/// Set a DateTime value
		/// </summary>
		/// <param name="value">value to set </param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path to value</param>
		/// <param name="rootKey">subkeyPath is relative to this</param>
		internal static void SetDateTime(
			DateTime value,
			string valueName,
			string subKeyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			SetString(
				DateTimeToString(value), valueName, subKeyPath, rootKey, libCallDepth);
		}



		static DateTime? StringToDateTime(
			string value,
			int libCallDepth)
		{
			libCallDepth++;

			if (value == null)
			{
				return null;
			}

			// A stored date is accepted only if it has a fractional-seconds part. Text without it
			// yields null, and the caller then returns its default.
			Regex rex = new Regex(@"^(\d+)/(\d+)/(\d+)\s*(\d+):(\d+):(\d+)(.\d+)$");
			Match dateTime = rex.Match(value);

			if (!dateTime.Success)
			{
				return null;
			}

			try
			{
				int index = 1;

				int year = int.Parse(dateTime.Groups[index++].Value);
				int month = int.Parse(dateTime.Groups[index++].Value);
				int day = int.Parse(dateTime.Groups[index++].Value);
				int hour = int.Parse(dateTime.Groups[index++].Value);
				int minute = int.Parse(dateTime.Groups[index++].Value);
				int second = int.Parse(dateTime.Groups[index++].Value);
				// The fractional part is parsed with the invariant culture so the separator does
				// not depend on the user's locale. For example, ".007" parses to 0.007 and becomes
				// 7 milliseconds.
				int millisecond = (int)(double.Parse(dateTime.Groups[index++].Value, CultureInfo.InvariantCulture) * 1000);

				return new DateTime(year, month, day, hour, minute, second, millisecond);
			}
			catch (Exception)
			{
				return null;
			}
		}

		static string DateTimeToString(DateTime value)
		{
			// Milliseconds are padded to three digits so the reader's fraction maps back exactly.
			// For example, 7 ms is written as ".007" and not ".7", which would read back as 700
			// ms.
			return string.Format("{0}/{1}/{2} {3}:{4}:{5}.{6:000}",
				value.Year, value.Month, value.Day,
				value.Hour, value.Minute, value.Second, value.Millisecond);
		}

		/// <summary>
		/// Get an integer value from HKCU
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <returns>retrieved value</returns>
		public static int GetInt(
			string valueName,
			string subKeyPath,
			int defaultValue)
		{
			int libCallDepth = 1;
			return GetInt(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get an integer value from HKCU
		/// </summary>
		/// <param name="valueNames">acceptable names registry item</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <returns>retrieved value</returns>
		public static int GetInt(
			string[] valueNames,
			string subKeyPath,
			int defaultValue)
		{
			int libCallDepth = 1;
			return GetInt(valueNames, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get an integer value
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		/// <returns>retrieved value</returns>
		public static int GetInt(
			string valueName,
			string subKeyPath,
			int defaultValue,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetInt(valueName, subKeyPath, defaultValue, rootKey, libCallDepth);
		}

		/// <summary>
		/// Get an integer value
		/// </summary>
		/// <param name="valueNames">acceptable registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		/// <returns>retrieved value</returns>
		public static int GetInt(
			string[] valueNames,
			string subKeyPath,
			int defaultValue,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetInt(valueNames, subKeyPath, defaultValue, rootKey, libCallDepth);
		}

		internal static int GetInt(
			string valueName,
			string subKeyPath,
			int defaultValue,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			// Only a value stored as a DWORD boxes to int. A string or QWORD value yields the
			// default instead of being converted.
			int? retrievedValue = GetValue(rootKey, subKeyPath, valueName, libCallDepth) as int?;
			return retrievedValue.HasValue ? retrievedValue.Value : defaultValue;
		}

		static int GetInt(
			string[] valueNames,
			string subKeyPath,
			int defaultValue,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide a name for the registry int value to be retrieved");
			}

			int? retrievedValue = GetValue(rootKey, subKeyPath, valueNames, libCallDepth) as int?;
			return retrievedValue.HasValue ? retrievedValue.Value : defaultValue;
		}

		/// <summary>
		/// Set an integer value in HKCU
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void SetInt(
			int value,
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			SetInt(value, valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Set an integer value in HKCU
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueNames">registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void SetInt(
			int value,
			string[] valueNames,
			string subKeyPath)
		{
			int libCallDepth = 1;
			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide a name for the registry int value to be set");
			}

			// The names are checked here directly, because this overload calls SetValueOK without
			// going through an internal SetInt.
			SetValueOK(Registry.CurrentUser, value, valueNames, subKeyPath, RegistryValueKind.DWord, libCallDepth);
		}

		/// <summary>
		/// Set an integer value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		public static void SetInt(
			int value,
			string valueName,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			SetInt(value, valueName, subKeyPath, rootKey, libCallDepth);
		}

		/// <summary>
		/// Set an integer value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueNames">registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		public static void SetInt(
			int value,
			string[] valueNames,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide a name for the registry int value to be set");
			}

			SetValueOK(rootKey, value, valueNames, subKeyPath, RegistryValueKind.DWord, libCallDepth);
		}

		internal static void SetInt(
			int value,
			string valueName,
			string subKeyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;
			SetValueOK(rootKey, value, valueName, subKeyPath, RegistryValueKind.DWord, libCallDepth);
		}

		/// <summary>
		/// Get a boolean value from HKCU
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <returns>retrieved value</returns>
		public static bool GetBool(
			string valueName,
			string subKeyPath,
			bool defaultValue)
		{
			int libCallDepth = 1;
			return GetBool(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get a boolean value from HKCU
		/// </summary>
		/// <param name="valueNames">acceptable registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <returns>retrieved value</returns>
		public static bool GetBool(
			string[] valueNames,
			string subKeyPath,
			bool defaultValue)
		{
			int libCallDepth = 1;
			return GetBool(valueNames, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get a boolean value
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		/// <returns>retrieved value</returns>
		public static bool GetBool(
			string valueName,
			string subKeyPath,
			bool defaultValue,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetBool(valueName, subKeyPath, defaultValue, rootKey, libCallDepth);
		}

		/// <summary>
		/// Get a boolean value
		/// </summary>
		/// <param name="valueNames">acceptable registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		/// <returns>retrieved value</returns>
		public static bool GetBool(
			string[] valueNames,
			string subKeyPath,
			bool defaultValue,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetBool(valueNames, subKeyPath, defaultValue, rootKey, libCallDepth);
		}

		internal static bool GetBool(
			string valueName,
			string subKeyPath,
			bool defaultValue,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			int? retrievedValue = GetValue(rootKey, subKeyPath, valueName, libCallDepth) as int?;
			// Any non-zero DWORD reads as true, not just 1. A missing value or a non-DWORD value
			// gives the default.
			return retrievedValue.HasValue ? retrievedValue.Value != 0 : defaultValue;
		}

		static bool GetBool(
			string[] valueNames,
			string subKeyPath,
			bool defaultValue,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide a name for the bool registry value to be retrieved");
			}

			int? retrievedValue = GetValue(rootKey, subKeyPath, valueNames, libCallDepth) as int?;
			return retrievedValue.HasValue ? retrievedValue.Value != 0 : defaultValue;
		}

		/// <summary>
		/// Set a boolean value in HKCU
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void SetBool(
			bool value,
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			SetBool(value, valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Set a boolean value in HKCU
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueNames">registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void SetBool(
			bool value,
			string[] valueNames,
			string subKeyPath)
		{
			int libCallDepth = 1;

			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide a name for the registry bool value to be set");
			}

			// The bool is stored as a DWORD of 1 or 0, which GetBool reads back through its
			// non-zero test.
			SetValueOK(Registry.CurrentUser, value ? 1 : 0, valueNames, subKeyPath, RegistryValueKind.DWord, libCallDepth);
		}

		/// <summary>
		/// Set a boolean value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		public static void SetBool(
			bool value,
			string valueName,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			SetBool(value, valueName, subKeyPath, rootKey, libCallDepth);
		}

		/// <summary>
		/// Set a boolean value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueNames">registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		public static void SetBool(
			bool value,
			string[] valueNames,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;

			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide a name for the registry bool value to be set");
			}

			SetValueOK(rootKey, value ? 1 : 0, valueNames, subKeyPath, RegistryValueKind.DWord, libCallDepth);
		}

		internal static void SetBool(
			bool value,
			string valueName,
			string subKeyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			// Storing 1 or 0 keeps bools readable through GetInt as well.
			int intValue = value ? 1 : 0;

			SetValueOK(rootKey, intValue, valueName, subKeyPath, RegistryValueKind.DWord, libCallDepth);
		}

		/// <summary>
		/// Get a binary value from HKCU
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <returns>retrieved value</returns>
		public static byte[] GetBinary(
			string valueName,
			string subKeyPath,
			byte[] defaultValue)
		{
			int libCallDepth = 1;
			return GetBinary(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get a binary value from HKCU
		/// </summary>
		/// <param name="valueNames">acceptable registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <returns>retrieved value</returns>
		public static byte[] GetBinary(
			string[] valueNames,
			string subKeyPath,
			byte[] defaultValue)
		{
			int libCallDepth = 1;
			return GetBinary(valueNames, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get a binary value
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		/// <returns>retrieved value</returns>
		public static byte[] GetBinary(
			string valueName,
			string subKeyPath,
			byte[] defaultValue,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetBinary(valueName, subKeyPath, defaultValue, rootKey, libCallDepth);
		}

		/// <summary>
		/// Get a binary value
		/// </summary>
		/// <param name="valueNames">acceptable registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="defaultValue">read failure default</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		/// <returns>retrieved value</returns>
		public static byte[] GetBinary(
			string[] valueNames,
			string subKeyPath,
			byte[] defaultValue,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetBinary(valueNames, subKeyPath, defaultValue, rootKey, libCallDepth);
		}

		static byte[] GetBinary(
			string valueName,
			string subKeyPath,
			byte[] defaultValue,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			// Only binary data reads as byte[]. A value of any other kind returns the default.
			byte[] retrievedValue = GetValue(rootKey, subKeyPath, valueName, libCallDepth) as byte[];
			return (retrievedValue != null) ? retrievedValue : defaultValue;
		}

		static byte[] GetBinary(
			string[] valueNames,
			string subKeyPath,
			byte[] defaultValue,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide a name for the binary registry value to be retrieved");
			}

			byte[] retrievedValue = GetValue(rootKey, subKeyPath, valueNames, libCallDepth) as byte[];
			return (retrievedValue != null) ? retrievedValue : defaultValue;
		}

		/// <summary>
		/// Set a binary value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void SetBinary(
			byte[] value,
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			SetBinary(value, valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Set a binary value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueNames">registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void SetBinary(
			byte[] value,
			string[] valueNames,
			string subKeyPath)
		{
			int libCallDepth = 1;
			SetBinary(value, valueNames, subKeyPath, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Set a binary value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		public static void SetBinary(
			byte[] value,
			string valueName,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			SetBinary(value, valueName, subKeyPath, rootKey, libCallDepth);
		}

		/// <summary>
		/// Set a binary value
		/// </summary>
		/// <param name="value">value to set</param>
		/// <param name="valueNames">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		public static void SetBinary(
			byte[] value,
			string[] valueNames,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			SetBinary(value, valueNames, subKeyPath, rootKey, libCallDepth);
		}

		static void SetBinary(
			byte[] value,
			string valueName,
			string subKeyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			if (value == null)
			{
				throw new ArgumentNullException("value", "Cannot set a registry binary value to null");
			}

			SetValueOK(rootKey, value, valueName, subKeyPath, RegistryValueKind.Binary, libCallDepth);
		}

		static void SetBinary(
			byte[] value,
			string[] valueNames,
			string subKeyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			if (value == null)
			{
				throw new ArgumentNullException("value", "Cannot set a registry binary value to null");
			}

			if (valueNames.Length == 0)
			{
				// This checks the binary setter's name list, even though the message text refers
				// to a string value.
				throw new ArgumentException("Please provide a name for the registry string value to be set");
			}

			SetValueOK(rootKey, value, valueNames, subKeyPath, RegistryValueKind.Binary, libCallDepth);
		}

		/// <summary>
		/// Delete a value from HKCU
		/// </summary>
		/// <param name="valueName">registry item name</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void DeleteValue(
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			DeleteValueOK(Registry.CurrentUser, valueName, subKeyPath, libCallDepth);
		}

		/// <summary>
		/// Delete a value from <pre>rootKey</pre>
		/// </summary>
		/// <param name="valueNames">registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void DeleteValue(
			string[] valueNames,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;

			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Cannot delete a value for zero value names.");
			}

			// Every name is deleted independently, and a failed delete does not stop the rest.
			foreach (string valueName in valueNames)
			{
				DeleteValueOK(rootKey, valueName, subKeyPath, libCallDepth);
			}
		}

		/// <summary>
		/// Delete a value from <pre>rootKey</pre>
		/// </summary>
		/// <param name="valueName">registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void DeleteValue(
			string valueName,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			DeleteValueOK(rootKey, valueName, subKeyPath, libCallDepth);
		}

		/// <summary>
		/// Delete a value from HKCU
		/// </summary>
		/// <param name="valueNames">registry item names</param>
		/// <param name="subKeyPath">registry relative path</param>
		public static void DeleteValue(
			string[] valueNames,
			string subKeyPath)
		{
			int libCallDepth = 1;

			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Cannot delete a value for zero value names.");
			}

			foreach (string valueName in valueNames)
			{
				DeleteValueOK(Registry.CurrentUser, valueName, subKeyPath, libCallDepth);
			}
		}

		/// <summary>
		/// Delete a key from HKCU
		/// </summary>
		/// <param name="subKeyPath">registry relative path</param>
		/// <returns>true if successful</returns>
		public static bool DeleteSubKey(
			string subKeyPath)
		{
			int libCallDepth = 1;
			return DeleteSubKeyOK(Registry.CurrentUser, subKeyPath, libCallDepth);
		}

		/// <summary>
		/// Delete a key
		/// </summary>
		/// <param name="rootKey">subKeyPath is relative to this</param>
		/// <param name="subKeyPath">registry relative path</param>
		/// <returns>true if successful</returns>
		public static bool DeleteSubKey(
			RegistryKey rootKey,
			string subKeyPath)
		{
			int libCallDepth = 1;
			return DeleteSubKeyOK(rootKey, subKeyPath, libCallDepth);
		}

		/// <summary>
		/// Get names of immediate sub-keys of <pre>parentKeyPath</pre> in HKCU
		/// </summary>
		/// <param name="parentKeyPath">registry relative path to the parent key e.g. <pre>hklm\subkey</pre></param>
		/// <returns>immediate sub-keys</returns>
		public static string[] GetSubKeys(
			string parentKeyPath)
		{
			int libCallDepth = 1;
			return GetSubKeys(parentKeyPath, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get names of immediate sub-keys of <pre>parentKeyPath</pre> in <pre>rootKey</pre>
		/// </summary>
		/// <param name="parentKeyPath">registry relative path to the parent key e.g. <pre>hklm\subkey</pre></param>
		/// <param name="rootKey">parentKeyPath is relative to this</param>
		/// <returns>immediate sub-keys</returns>
		public static string[] GetSubKeys(
			string parentKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetSubKeys(parentKeyPath, rootKey, libCallDepth);
		}

		static string[] GetSubKeys(
			string parentKeyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;
			string message;

			if (parentKeyPath == null)
			{
				message = "Please provide a parent path for the sub-keys to be enumerated.";
				throw new ArgumentNullException("parentKeyPath", message);
			}

			// Paths longer than 255 characters are rejected before the registry is touched.
			if (parentKeyPath.Length > MaxSubKeyPathLen)
			{
				message = string.Format("Please provide a parent path with no more than {0} characters.",
					MaxSubKeyPathLen);
				throw new ArgumentException(message);
			}

			// An empty array, never null, is returned when the parent key is missing or
			// unreadable, so callers can loop without a null check.
			string[] subKeyNames = new string[0];
			RegistryKey parentKey = null;

			try
			{
				parentKey = OpenSubKey(rootKey, parentKeyPath, libCallDepth);

				if (parentKey == null)
				{
					return subKeyNames;
				}

				return parentKey.GetSubKeyNames();
			}
			catch (SecurityException)
			{
				return subKeyNames;
			}
			catch (ObjectDisposedException error)
			{
				// A closed root key surfaces as an argument error naming rootKey, not as
				// ObjectDisposedException.
				throw new ArgumentException("Please provide an open root key, closed keys cannot be accessed",
					"rootKey", error);
			}
			finally
			{
				// The opened parent key is closed after its names have been copied into the
				// returned array.
				if (parentKey != null)
				{
					parentKey.Close();
				}
			}
		}

		/// <summary>
		/// Get value names associated with <pre>key</pre> in HKCU
		/// </summary>
		/// <param name="keyPath">registry key to get values names from</param>
		/// <returns>value names</returns>
		public static string[] GetValueNames(
			string keyPath)
		{
			int libCallDepth = 1;
			return GetValueNames(keyPath, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get value names associated with <pre>key</pre> in <pre>rootKey</pre>
		/// </summary>
		/// <param name="keyPath">registry key to get values names from</param>
		/// <param name="rootKey">key is relative to this</param>
		/// <returns>value names</returns>
		public static string[] GetValueNames(
			string keyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetValueNames(keyPath, rootKey, libCallDepth);
		}

		static string[] GetValueNames(
			string keyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;
			string message;

			if (keyPath == null)
			{
				message = "Please provide a key for the values to be enumerated.";
				throw new ArgumentNullException("keyPath", message);
			}

			if (keyPath.Length > MaxSubKeyPathLen)
			{
				message = string.Format("Please provide a key path with no more than {0} characters.",
					MaxSubKeyPathLen);
				throw new ArgumentException(message, "keyPath");
			}

			// An empty array is returned for a missing or unreadable key as well as for a key with
			// no values.
			string[] valueNames = new string[0];
			RegistryKey key = null;

			try
			{
				key = OpenSubKey(rootKey, keyPath, libCallDepth);

				if (key == null)
				{
					return valueNames;
				}

				valueNames = key.GetValueNames();
				return valueNames;
			}
			catch (SecurityException)
			{
				return valueNames;
			}
			catch (ObjectDisposedException error)
			{
				throw new ArgumentException("Please provide an open root key, closed keys cannot be accessed",
					"rootKey", error);
			}
			finally
			{
				if (key != null)
				{
					key.Close();
				}
			}
		}

		/// <summary>
		/// Get kind associated with <pre>valueName</pre> under <pre>subKeyPath</pre> in HKCU
		/// </summary>
		/// <param name="keyPath">registry key to get value kind for e.g. <pre>hklm\subkey</pre></param>
		/// <param name="valueName">registry key value to get kind for</param>
		/// <returns>kind (see <pre>RegistryValueKind</pre>) of value</returns>
		public static RegistryValueKind GetValueKind(
			string keyPath,
			string valueName)
		{
			int libCallDepth = 1;
			return GetValueKind(keyPath, valueName, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Get kind associated with <pre>valueName</pre> under <pre>subKeyPath</pre> in <pre>rootKey</pre>
		/// </summary>
		/// <param name="keyPath">registry key to get value kind for e.g. <pre>hklm\subkey</pre></param>
		/// <param name="valueName">registry key value to get kind for</param>
		/// <param name="rootKey">key is relative to this</param>
		/// <returns>kind (see <pre>RegistryValueKind</pre>) of value</returns>
		public static RegistryValueKind GetValueKind(
			string keyPath,
			string valueName,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return GetValueKind(keyPath, valueName, rootKey, libCallDepth);
		}

		static RegistryValueKind GetValueKind(
			string keyPath,
			string valueName,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			RegistryKey subKey = OpenSubKey(rootKey, keyPath, libCallDepth);

			// Unlike the other readers, a key that cannot be opened is an error here, because
			// there is no default kind to return.
			if (subKey == null)
			{
				throw new ArgumentException("RegistryHelper: Failed to get type, cannot open key");
			}

			try
			{
				// An IOException means the value name is missing. It is rethrown as
				// ArgumentException so callers handle a single exception type.
				return subKey.GetValueKind(valueName);
			}
			catch (IOException error)
			{
				throw new ArgumentException("RegistryHelper: Failed to get type, value does not exist", error);
			}
			catch (SecurityException error)
			{
				throw new ArgumentException("RegistryHelper: Failed to get type, user does not have permissions to read",
					error);
			}
			catch (UnauthorizedAccessException error)
			{
				throw new ArgumentException(
					"RegistryHelper: Failed to get type, user does not have necessary registry rights", error);
			}
			finally
			{
				// The sub-key is closed on every path, including the rethrow paths.
				subKey.Close();
			}
		}

		/// <summary>
		/// Test if <pre>valueName</pre> exists under <pre>keyPath</pre> in HKCU
		/// </summary>
		/// <param name="valueName">registry key value name</param>
		/// <param name="subKeyPath">registry relative path to key e.g. <pre>hklm\subkey</pre></param>
		/// <returns>true if it exists</returns>
		public static bool Exists(
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			return ValueExists(valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Test if <pre>valueName</pre> exists under <pre>keyPath</pre> in <pre>rootKey</pre>
		/// </summary>
		/// <param name="valueName">registry key value name</param>
		/// <param name="subKeyPath">registry relative path to key e.g. <pre>hklm\subkey</pre></param>
		/// <param name="rootKey">key is relative to this</param>
		/// <returns>true if it exists</returns>
		public static bool Exists(
			string valueName,
			string subKeyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return ValueExists(valueName, subKeyPath, rootKey, libCallDepth);
		}

		static bool ValueExists(
			string valueName,
			string keyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;

			string message;

			if (keyPath == null)
			{
				message = "Please provide a path for the value to be tested.";
				throw new ArgumentNullException("keyPath", message);
			}

			if (keyPath.Length > MaxSubKeyPathLen)
			{
				message = string.Format("Please provide a path with no more than {0} characters.", MaxSubKeyPathLen);
				throw new ArgumentException(message, "keyPath");
			}

			try
			{
				RegistryKey key = OpenSubKey(rootKey, keyPath, libCallDepth);

				if (key == null)
				{
					return false;
				}

				try
				{
					// A value exists only if it can be read. A value that is present but
					// unreadable reports false.
					return GetValueFromSubKey(key, valueName, libCallDepth) != null;
				}
				finally
				{
					key.Close();
				}
			}
			catch (SecurityException)
			{
				// A permission failure reports the value as not existing rather than throwing.
				return false;
			}
			catch (ObjectDisposedException error)
			{
				throw new ArgumentException("Please provide an open root key, closed keys cannot be accessed",
					"rootKey", error);
			}
		}

		/// <summary>
		/// Test if sub-key <pre>subKeyPath</pre> exists in HKCU
		/// </summary>
		/// <param name="subKeyPath">registry relative path</param>
		/// <returns>true if it exists</returns>
		public static bool Exists(
			string subKeyPath)
		{
			int libCallDepth = 1;
			return KeyExists(subKeyPath, Registry.CurrentUser, libCallDepth);
		}

		/// <summary>
		/// Test if <pre>keyPath</pre> exists in <pre>rootKey</pre>
		/// </summary>
		/// <param name="keyPath">registry relative path</param>
		/// <param name="rootKey">key is relative to this</param>
		/// <returns>true if it exists</returns>
		public static bool Exists(
			string keyPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			return KeyExists(keyPath, rootKey, libCallDepth);
		}

		static bool KeyExists(
			string keyPath,
			RegistryKey rootKey,
			int libCallDepth)
		{
			libCallDepth++;
			string message;

			if (keyPath == null)
			{
				message = "Please provide the key to be tested.";
				throw new ArgumentNullException("keyPath", message);
			}

			if (keyPath.Length > MaxSubKeyPathLen)
			{
				message = string.Format("Please provide a path with no more than {0} characters.", MaxSubKeyPathLen);
				throw new ArgumentException(message, "keyPath");
			}

			try
			{
				// The key is opened directly here rather than through OpenSubKey, because that
				// helper turns permission errors into null, which would be read as absent.
				RegistryKey key = rootKey.OpenSubKey(keyPath);

				if (key == null)
				{
					return false;
				}

				key.Close();

				return true;
			}
			catch (SecurityException)
			{
				// A key that exists but cannot be opened for lack of rights still counts as
				// existing. Only a null from OpenSubKey means it is absent.
				return true;
			}
			catch (UnauthorizedAccessException)
			{
				return true;
			}
			catch (ObjectDisposedException error)
			{
				throw new ArgumentException("Please provide an open root key, closed keys cannot be accessed",
					"rootKey", error);
			}
		}

		#endregion Public methods

		#region Licence values and shared utility

		// keys

		public static string GetLicenceString(
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			// Any non-string licence value, such as a DWORD, comes back as null.
			return GetLicenceValue(subKeyPath, valueName, libCallDepth) as string;
		}

		static object GetLicenceValue(
			string subKeyPath,
			string valueName,
			int libCallDepth)
		{
			libCallDepth++;

			// Sources are tried in a fixed order: HKCU, then the per-user virtual store copy of
			// machine keys, then HKLM. The first non-null value wins, so a user-level entry hides
			// a machine-level one.
			foreach (RegistryKey key in licenceRegistrySearchSequence)
			{
				// The virtual store entry is null when that key could not be opened when the class
				// was first used. It is skipped rather than treated as a failure.
				if (key == null)
				{
					continue;
				}

				object retrievedValue = GetValue(key, subKeyPath, valueName, libCallDepth);

				if (retrievedValue != null)
				{
					return retrievedValue;
				}
			}

			return null;
		}

		static object GetValue(
			RegistryKey rootKey,
			string subKeyPath,
			string valueName,
			int libCallDepth)
		{
			libCallDepth++;

			// A key that is missing or unreadable gives null, which the typed getters turn into
			// their defaults.
			RegistryKey subKey = OpenSubKey(rootKey, subKeyPath, libCallDepth);

			if (subKey == null)
			{
				return null;
			}

			try
			{
				return GetValueFromSubKey(subKey, valueName, libCallDepth);
			}
			finally
			{
				// The sub-key is closed only after the value has been read out of it.
				subKey.Close();
			}
		}

		static object GetValue(
			RegistryKey rootKey,
			string subKeyPath,
			string[] valueNames,
			int libCallDepth)
		{
			libCallDepth++;

			// An empty name list is rejected here as well as by the typed callers.
			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide 1 or more possible names for the registry value to get",
					"valueNames");
			}

			RegistryKey subKey = OpenSubKey(rootKey, subKeyPath, libCallDepth);

			if (subKey == null)
			{
				return null;
			}

			try
			{
				return GetValue(subKey, valueNames, libCallDepth);
			}
			finally
			{
				subKey.Close();
			}
		}

		static object GetValue(
			RegistryKey subKey,
			string[] valueNames,
			int libCallDepth)
		{
			libCallDepth++;

			// The names are tried in order and the first non-null value wins, so list the
			// preferred name first.
			foreach (string valueName in valueNames)
			{
				object retrievedValue = GetValueFromSubKey(subKey, valueName, libCallDepth);

				if (retrievedValue != null)
				{
					return retrievedValue;
				}
			}

			return null;
		}

		static RegistryKey OpenSubKey(
			RegistryKey rootKey,
			string keyPath,
			int libCallDepth)
		{
			libCallDepth++;

			string debug = string.Format("{0}\\{1}", rootKey, keyPath);

			try
			{
				// Permission failures are mapped to null, the same as a missing key, so callers
				// cannot tell the two apart.
				RegistryKey subKey = rootKey.OpenSubKey(keyPath);

				if (subKey == null)
				{
					return null;
				}

				return subKey;
			}
			catch (SecurityException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
			catch (ObjectDisposedException error)
			{
				// A closed root key is reported as an argument error rather than
				// ObjectDisposedException.
				throw new ArgumentException("Please provide an open root key, closed keys cannot be accessed",
					"rootKey", error);
			}
		}

		static object GetValueFromSubKey(
			RegistryKey subKey,
			string valueName,
			int libCallDepth)
		{
			libCallDepth++;

			try
			{
				// The value is read with RegistryKey.GetValue's default handling, so expandable
				// strings come back already expanded.
				return subKey.GetValue(valueName);
			}
			catch (SecurityException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
		}

		static bool SetValueOK(
			RegistryKey rootKey,
			object value,
			string[] valueNames,
			string subKeyPath,
			RegistryValueKind kind,
			int libCallDepth)
		{
			libCallDepth++;

			if (valueNames.Length == 0)
			{
				throw new ArgumentException("Please provide 1 or more possible names for the registry value to set",
					"valueNames");
			}

			// The first name that is written successfully gets the value and every later name is
			// deleted, so only one spelling survives. For example, with names {"New", "Old"},
			// "New" is written and "Old" is removed. If "New" cannot be written, "Old" is tried
			// instead.
			bool valueNameSetSuccessfully = false;

			foreach (string valueName in valueNames)
			{
				// Once a write has succeeded, the remaining names are only deleted. Their delete
				// results are ignored, so the return value reflects only the write.
				if (valueNameSetSuccessfully)
				{
					DeleteValueOK(rootKey, valueName, subKeyPath, libCallDepth);
				}
				else
				{
					valueNameSetSuccessfully = SetValueOK(rootKey, value, valueName, subKeyPath, kind, libCallDepth);
				}
			}

			return valueNameSetSuccessfully;
		}

		static bool SetValueOK(
			RegistryKey rootKey,
			object value,
			string valueName,
			string subKeyPath,
			RegistryValueKind kind,
			int libCallDepth)
		{
			libCallDepth++;
			// A null value deletes the name instead of writing it. This is the path the licence
			// setters take when given null.
			if (value == null)
			{
				return DeleteValueOK(rootKey, valueName, subKeyPath, libCallDepth);
			}

			try
			{
				// CreateSubKey creates any missing keys along the path, so writing to a new
				// location needs no separate create step.
				RegistryKey key = rootKey.CreateSubKey(subKeyPath);

				try
				{
					// The kind is forced by the caller, so an int is stored as a DWORD and a bool as a
					// DWORD of 0 or 1, whatever type the value already had.
					key.SetValue(valueName, value, kind);
					return true;
				}
				finally
				{
					key.Close();
				}
			}
			catch (SecurityException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		internal static bool DeleteValueOK(
			RegistryKey rootKey,
			string valueName,
			string keyPath,
			int libCallDepth)
		{
			libCallDepth++;

			try
			{
				// The key is opened for writing through CreateSubKey, which creates the key path
				// if it does not exist yet.
				RegistryKey key = rootKey.CreateSubKey(keyPath);

				try
				{
					// A value that is already absent counts as deleted, so repeated deletes of the
					// same name all return true.
					if (key.GetValue(valueName) == null)
					{
						return true;
					}

					key.DeleteValue(valueName);
					return true;
				}
				finally
				{
					key.Close();
				}
			}
			catch (ArgumentException)
			{
				return true;
			}
			catch (SecurityException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		static bool DeleteSubKeyOK(
			RegistryKey rootKey,
			string keyPath,
			int libCallDepth)
		{
			libCallDepth++;

			try
			{
				// A missing key is not an error, so deleting a key that was never created returns
				// true.
				bool throwOnMissingSubKey = false;
				rootKey.DeleteSubKey(keyPath, throwOnMissingSubKey);
				return true;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
			catch (SecurityException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		static bool CopyKeyOK(
			RegistryKey rootKey,
			string srcPath,
			string destPath,
			int libCallDepth)
		{
			libCallDepth++;

			// A source key that cannot be read because of permissions ends the copy with false
			// before anything is created at the destination.
			RegistryKey sourceKey = OpenSourceKey(rootKey, srcPath, libCallDepth);

			if (sourceKey == null)
			{
				return false;
			}

			// The destination is created if missing, so a failed copy can still leave an empty
			// destination key behind.
			RegistryKey destinationKey = OpenDestinationKey(rootKey, destPath, libCallDepth);

			if (destinationKey == null)
			{
				// The source is already open here, so it must be closed before the early return.
				sourceKey.Close();
				return false;
			}

			try
			{
				// Only the values directly under the source key are copied, with their original
				// kinds, and expandable strings unexpanded. Sub-keys are not copied, and same-named
				// values at the destination are overwritten.
				foreach (string valueName in sourceKey.GetValueNames())
				{
					object value = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
					RegistryValueKind valueKind = sourceKey.GetValueKind(valueName);

					destinationKey.SetValue(valueName, value, valueKind);
				}

				return true;
			}
			finally
			{
				sourceKey.Close();
				destinationKey.Close();
			}
		}

		static RegistryKey OpenSourceKey(
			RegistryKey rootKey,
			string srcPath,
			int libCallDepth)
		{
			libCallDepth++;

			try
			{
				return rootKey.OpenSubKey(srcPath);
			}
			catch (SecurityException)
			{
				return null;
			}
		}

		static RegistryKey OpenDestinationKey(
			RegistryKey rootKey,
			string destPath,
			int libCallDepth)
		{
			libCallDepth++;

			try
			{
				return rootKey.CreateSubKey(destPath);
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
		}

		public static bool SetLicenceStringOK(
			bool allUsers,
			string value,
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			// allUsers selects HKLM, which usually needs administrative rights. Without them the
			// write returns false rather than throwing.
			return SetValueOK(
				allUsers ? Registry.LocalMachine : Registry.CurrentUser,
				value,
				valueName,
				subKeyPath,
				RegistryValueKind.String,
				libCallDepth);
		}

		[Obsolete("Use SetLicenceStringOK instead", false)]
		public static void SetLicenceString(
			bool allUsers,
			string value,
			string valueName,
			string subKeyPath)
		{
			int libCallDepth = 1;
			// This performs the same write as SetLicenceStringOK but discards the success flag.
			SetValueOK(
				allUsers ? Registry.LocalMachine : Registry.CurrentUser,
				value,
				valueName,
				subKeyPath,
				RegistryValueKind.String,
				libCallDepth);
		}

		public static bool CopyKey(
			string srcPath,
			string destPath,
			RegistryKey rootKey)
		{
			int libCallDepth = 1;
			// The source and destination paths are both relative to the same root key.
			return CopyKeyOK(rootKey, srcPath, destPath, libCallDepth);
		}

		#endregion Licence values and shared utility
	}
}
