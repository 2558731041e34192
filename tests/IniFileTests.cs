/*
 * Checks IniFile's static path-based calls and its instance wrapper against a small file written
 * anew for each fact in its own temp folder. Reads cover section and key lists, case-insensitive
 * lookup, trimmed values and defaults; writes check that untouched lines, their spacing and their
 * order are kept. Dispose deletes the folder, so no fact sees another's edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace VelviVex.Tests
{
	public class IniFileTests : IDisposable
	{
		/// <summary>
		/// The field initializer runs before the constructor body, so the folder already exists
		/// when the constructor writes the file; FullName makes the path absolute.
		/// </summary>
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "VelviVexIniTests", Guid.NewGuid().ToString("N"))).FullName;
		private readonly string path;

		public IniFileTests()
		{
			path = Path.Combine(folder, "UtilsTest.exe.ini");
			File.WriteAllText(path,
				"[Settings]\n" +
				"Purpose = Program settings\n" +
				"\n" +
				"[Monitored]\n" +
				"01=File1.txt\n" +
				"02=File2.txt\n" +
				"03=File3.txt\n");
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ReadsSectionsKeysAndValues()
		{
			Assert.Equal(new[] { "Settings", "Monitored" }, IniFile.GetSectionNames(path));
			// Section and key names match regardless of case: "monitored" finds "[Monitored]", and
			// "SETTINGS" with "purpose" finds the value, which comes back without the spaces
			// around "=".
			Assert.Equal(new[] { "01", "02", "03" }, IniFile.GetKeys(path, "monitored"));
			Assert.Empty(IniFile.GetKeys(path, "Missing"));
			Assert.Equal("Program settings", IniFile.GetValue(path, "SETTINGS", "purpose", "none"));
			// The default is trimmed too: " none " comes back as "none".
			Assert.Equal("none", IniFile.GetValue(path, "Settings", "Missing", " none "));

			IniFile ini = new IniFile(path);
			Assert.Equal(new[] { "Settings", "Monitored" }, ini.GetSectionNames());
			Assert.Equal("File2.txt", ini.GetValue("Monitored", "02", "none"));
			Dictionary<string, string> monitored = ini.GetSection("Monitored");
			Assert.Equal(3, monitored.Count);
			Assert.Equal("File3.txt", monitored["03"]);
		}

		[Fact]
		public void MissingFileGivesTheDefault()
		{
			string missing = Path.Combine(folder, "missing.ini");

			// A missing file gives the default and empty lists rather than an exception.
			Assert.Equal("none", IniFile.GetValue(missing, "Settings", "Purpose", "none"));
			Assert.Empty(IniFile.GetKeys(missing, "Settings"));
			Assert.Empty(IniFile.GetSectionNames(missing));
		}

		[Fact]
		public void LongValuesAndListsAreReadWhole()
		{
			// 600 characters and 100 keys check that a long value and a long key list come back
			// whole, with keys in the order they were written.
			string longValue = new string('x', 600);
			IniFile.SetValue(path, "Long", "Text", longValue);
			for (int k = 0; k < 100; k++)
			{
				IniFile.SetValue(path, "Many", "Key" + k, "v");
			}

			Assert.Equal(longValue, IniFile.GetValue(path, "Long", "Text", ""));
			Assert.Equal(Enumerable.Range(0, 100).Select(k => "Key" + k), IniFile.GetKeys(path, "Many"));
		}

		[Fact]
		public void WritesKeepTheOtherLines()
		{
			IniFile ini = new IniFile(path);
			ini.SetValue("Settings", "Mode", "fast");
			ini.SetValue("Monitored", "02", "Other.txt");
			ini.SetValue("New", "Key", "two\nlines");
			ini.ClearValue("Monitored", "01");
			IniFile.DeleteKey(path, "Monitored", "03");
			IniFile.SetValue(path, "Monitored", "04", "File4.txt");

			// Expected edits: a new key goes at the end of its section before the blank line; an
			// existing key is replaced in place; a new section is appended at the end with the
			// newline in its value turned into a space; ClearValue and DeleteKey each remove the
			// key's line; the spaced "Purpose = " line stays verbatim.
			Assert.Equal(
				"[Settings]\n" +
				"Purpose = Program settings\n" +
				"Mode=fast\n" +
				"\n" +
				"[Monitored]\n" +
				"02=Other.txt\n" +
				"04=File4.txt\n" +
				"[New]\n" +
				"Key=two lines\n",
				File.ReadAllText(path));

			ini.DeleteSection("Settings");
			IniFile.DeleteSection(path, "New");
			Assert.Equal(new[] { "Monitored" }, ini.GetSectionNames());

			string created = Path.Combine(folder, "created.ini");
			// Writing to a missing file creates it with the section header and key line, ending
			// lines with "\n".
			IniFile.SetValue(created, "Section", "Key", "Value");
			Assert.Equal("[Section]\nKey=Value\n", File.ReadAllText(created));
		}

		[Fact]
		public void ArgumentErrors()
		{
			Assert.Throws<ArgumentNullException>(() => IniFile.GetKeys(path, null));
			Assert.Throws<ArgumentNullException>(() => IniFile.GetValue(path, null, "01", ""));
			Assert.Throws<ArgumentNullException>(() => IniFile.GetValue(path, "Monitored", null, ""));
			Assert.Throws<ArgumentNullException>(() => IniFile.SetValue(path, null, "01", "x"));
			Assert.Throws<ArgumentNullException>(() => IniFile.SetValue(path, "Monitored", null, "x"));
			// A key with a leading space is refused with ArgumentException, while null names and
			// values give ArgumentNullException.
			Assert.Throws<ArgumentException>(() => IniFile.SetValue(path, "Monitored", " 01", "x"));
			Assert.Throws<ArgumentNullException>(() => IniFile.SetValue(path, "Monitored", "01", null));
			Assert.Throws<ArgumentNullException>(() => IniFile.DeleteKey(path, "Monitored", null));
		}
	}
}
