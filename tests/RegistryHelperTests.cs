/*
 * Round-trips typed values through RegistryHelper under a test key in the current user hive, and
 * checks defaults for missing or mismatched values, name lists that replace old names, listing,
 * existence, deletion, key copying and the licence string that prefers the current user. xUnit
 * builds the class once per fact, so the constructor deletes the whole test key tree before each
 * one; the false argument avoids an exception when the key is absent. Facts write real registry
 * values.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace VelviVex.Tests
{
	public class RegistryHelperTests
	{
		/// <summary>
		/// A subkey path relative to the hive, with backslash separators.
		/// </summary>
		private const string KeyPath = @"Software\VelviVex Tests\Helper";

		public RegistryHelperTests()
		{
			Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
		}

		[Fact]
		public void TypedValuesRoundTripWithDefaults()
		{
			// Before any write every getter returns the default it was given, including null for
			// binary.
			Assert.Equal("none", RegistryHelper.GetString("s", KeyPath, "none"));
			Assert.Equal(-1, RegistryHelper.GetInt("i", KeyPath, -1));
			Assert.True(RegistryHelper.GetBool("b", KeyPath, true));
			Assert.Equal(DateTime.MinValue, RegistryHelper.GetDateTime("d", KeyPath, DateTime.MinValue));
			Assert.Null(RegistryHelper.GetBinary("x", KeyPath, null));

			// The milliseconds are part of the value and the round trip is expected to return it
			// exactly, so the stored form keeps sub-second precision.
			DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, 251);
			RegistryHelper.SetString("text", "s", KeyPath);
			RegistryHelper.SetInt(12345, "i", KeyPath);
			RegistryHelper.SetBool(false, "b", KeyPath);
			RegistryHelper.SetDateTime(when, "d", KeyPath);
			RegistryHelper.SetBinary(new byte[] { 1, 2, 3 }, "x", KeyPath);

			Assert.Equal("text", RegistryHelper.GetString("s", KeyPath, "none"));
			Assert.Equal(12345, RegistryHelper.GetInt("i", KeyPath, -1));
			Assert.False(RegistryHelper.GetBool("b", KeyPath, true));
			Assert.Equal(when, RegistryHelper.GetDateTime("d", KeyPath, DateTime.MinValue));
			Assert.Equal(new byte[] { 1, 2, 3 }, RegistryHelper.GetBinary("x", KeyPath, null));
			Assert.Throws<ArgumentNullException>(() => RegistryHelper.SetString(null, "s", KeyPath));
		}

		[Fact]
		public void ValueOfAnotherKindGivesTheDefault()
		{
			RegistryHelper.SetString("text", "s", KeyPath);
			RegistryHelper.SetInt(7, "i", KeyPath);

			// Reading a value as another kind gives the default: the string under "s" is no int,
			// bool, binary or date, and the DWord under "i" is no string.
			Assert.Equal(-1, RegistryHelper.GetInt("s", KeyPath, -1));
			Assert.True(RegistryHelper.GetBool("s", KeyPath, true));
			Assert.Equal("none", RegistryHelper.GetString("i", KeyPath, "none"));
			Assert.Null(RegistryHelper.GetBinary("s", KeyPath, null));
			Assert.Equal(DateTime.MaxValue, RegistryHelper.GetDateTime("s", KeyPath, DateTime.MaxValue));
			// A DWord of 7 read as bool gives true against a default of false, so a nonzero number
			// counts as true.
			Assert.True(RegistryHelper.GetBool("i", KeyPath, false));
		}

		[Fact]
		public void NameListsWriteTheFirstAndReadTheFirstFound()
		{
			RegistryHelper.SetString("old", "Old name", KeyPath);
			// With a name list the first name present wins: "New name" is absent, so "Old name"
			// supplies "old".
			Assert.Equal("old", RegistryHelper.GetString(new[] { "New name", "Old name" }, KeyPath, "none"));

			// Writing with a list stores under the first name and removes the rest, leaving only
			// "New name".
			RegistryHelper.SetString("new", new[] { "New name", "Old name" }, KeyPath);
			Assert.Equal(new[] { "New name" }, RegistryHelper.GetValueNames(KeyPath));

			RegistryHelper.SetInt(5, "Old int", KeyPath);
			RegistryHelper.SetInt(6, new[] { "New int", "Old int" }, KeyPath);
			// "Missing" is skipped and "New int" holds 6; the list write has already deleted "Old
			// int".
			Assert.Equal(6, RegistryHelper.GetInt(new[] { "Missing", "New int" }, KeyPath, -1));
			Assert.False(RegistryHelper.Exists("Old int", KeyPath));
			// An empty name list is refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => RegistryHelper.GetString(new string[0], KeyPath, "none"));
		}

		[Fact]
		public void KeysAndValuesAreListedTestedAndDeleted()
		{
			// For an absent key the lists are empty rather than null, while GetValueKind throws;
			// note GetValueKind takes the key before the name, unlike the other calls.
			Assert.False(RegistryHelper.Exists(KeyPath));
			Assert.Empty(RegistryHelper.GetSubKeys(KeyPath));
			Assert.Empty(RegistryHelper.GetValueNames(KeyPath));
			Assert.Throws<ArgumentException>(() => RegistryHelper.GetValueKind(KeyPath, "i"));

			RegistryHelper.SetInt(1, "i", KeyPath);
			RegistryHelper.SetString("a", "s", KeyPath + @"\Child");
			Assert.True(RegistryHelper.Exists(KeyPath));
			Assert.True(RegistryHelper.Exists("i", KeyPath));
			Assert.False(RegistryHelper.Exists("j", KeyPath));
			Assert.Equal(new[] { "child" }, RegistryHelper.GetSubKeys(KeyPath)); // Mono lowers key names
			Assert.Equal(RegistryValueKind.DWord, RegistryHelper.GetValueKind(KeyPath, "i"));

			RegistryHelper.DeleteValue("i", KeyPath);
			Assert.False(RegistryHelper.Exists("i", KeyPath));
			Assert.True(RegistryHelper.DeleteSubKey(KeyPath + @"\Child"));
			Assert.False(RegistryHelper.Exists(KeyPath + @"\Child"));
			// Deleting a subkey that is already gone still returns true.
			Assert.True(RegistryHelper.DeleteSubKey(KeyPath + @"\Child"));
		}

		[Fact]
		public void CopyKeyCopiesValuesWithTheirKinds()
		{
			RegistryHelper.SetInt(9, "i", KeyPath + @"\From");
			RegistryHelper.SetString("a", "s", KeyPath + @"\From");

			// Arguments are source, destination and hive; the int and string arrive with their
			// kinds, and a missing source gives false.
			Assert.True(RegistryHelper.CopyKey(KeyPath + @"\From", KeyPath + @"\To", Registry.CurrentUser));
			Assert.Equal(9, RegistryHelper.GetInt("i", KeyPath + @"\To", -1));
			Assert.Equal("a", RegistryHelper.GetString("s", KeyPath + @"\To", "none"));
			Assert.False(RegistryHelper.CopyKey(KeyPath + @"\Missing", KeyPath + @"\To", Registry.CurrentUser));
		}

		[Fact]
		public void LicenceStringPrefersTheCurrentUser()
		{
			Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
			Assert.Null(RegistryHelper.GetLicenceString("licence", KeyPath));

			// True writes under the local machine hive, as the next read confirms.
			Assert.True(RegistryHelper.SetLicenceStringOK(true, "machine", "licence", KeyPath));
			Assert.Equal("machine", RegistryHelper.GetString("licence", KeyPath, null, Registry.LocalMachine));
			Assert.Equal("machine", RegistryHelper.GetLicenceString("licence", KeyPath));

			Assert.True(RegistryHelper.SetLicenceStringOK(false, "user", "licence", KeyPath));
			// With both hives holding a value, the current user's value is returned.
			Assert.Equal("user", RegistryHelper.GetLicenceString("licence", KeyPath));
			// The constructor clears only the current user hive, so the machine copy is removed
			// here.
			Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
		}
	}
}
