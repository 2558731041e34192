/*
 * Exercises FileHelper against a fresh temporary folder per test instance: unique folder and file
 * creation, replacement of invalid characters, renaming of device names, relative paths, pattern
 * deletes, attribute checks and the data folder location. xUnit builds a new instance for each
 * fact, so the constructor creates the folder and Dispose removes it with everything inside, and
 * no fact sees files another fact left behind.
 */
using System;
using System.IO;
using Xunit;

namespace VelviVex.Tests
{
	public class FileHelperTests : IDisposable
	{
		/// <summary>
		/// The GUID in "N" format is 32 hex digits with no hyphens, giving each instance its own
		/// folder under the shared temp parent so repeated or parallel runs do not collide.
		/// </summary>
		private readonly string root = Path.Combine(Path.GetTempPath(), "VelviVexFileHelperTests", Guid.NewGuid().ToString("N"));

		public FileHelperTests()
		{
			Directory.CreateDirectory(root);
		}

		public void Dispose()
		{
			// Recursive delete, so the "data (n)" folders and report files the facts create go
			// with the folder.
			Directory.Delete(root, true);
		}

		[Fact]
		public void CreateUniqueFolderPathAddsNumberWhenTaken()
		{
			string preferred = Path.Combine(root, "data");

			// The first call finds the preferred path free and creates it unchanged; the second
			// finds it taken and is expected to return the name with " (1)" appended, also created
			// on disk.
			string first = FileHelper.CreateUniqueFolderPath(preferred);
			string second = FileHelper.CreateUniqueFolderPath(preferred);

			Assert.Equal(preferred, first);
			Assert.Equal(Path.Combine(root, "data (1)"), second);
			Assert.True(Directory.Exists(first));
			Assert.True(Directory.Exists(second));
			// A trailing slash is expected to be ignored, so the same base name "data" is found
			// taken twice and gets the next number, 2; a blank path throws
			// ArgumentOutOfRangeException.
			Assert.Equal(Path.Combine(root, "data (2)"), FileHelper.CreateUniqueFolderPath(preferred + "/"));
			Assert.Throws<ArgumentOutOfRangeException>(() => FileHelper.CreateUniqueFolderPath(" "));
		}

		[Fact]
		public void CreateUniqueFilePathAddsNumberBeforeExtension()
		{
			string preferred = Path.Combine(root, "sub", "report.txt");

			// The "sub" folder does not exist before this call, yet the first result is still
			// expected to be the preferred path itself.
			string first = FileHelper.CreateUniqueFilePath(preferred);
			string second = FileHelper.CreateUniqueFilePath(preferred);
			// The folder-and-name overload continues the same numbering, and the number goes
			// before the extension: "report (2).txt", not "report.txt (2)".
			string third = FileHelper.CreateUniqueFilePath(Path.Combine(root, "sub"), "report.txt");

			Assert.Equal(preferred, first);
			Assert.Equal(Path.Combine(root, "sub", "report (1).txt"), second);
			Assert.Equal(Path.Combine(root, "sub", "report (2).txt"), third);
			Assert.True(File.Exists(second));
			Assert.Throws<ArgumentNullException>(() => FileHelper.CreateUniqueFilePath(null));
			Assert.Throws<ArgumentOutOfRangeException>(() => FileHelper.CreateUniqueFilePath(root, " "));
		}

		[Fact]
		public void InvalidCharactersAreReplaced()
		{
			// In a file name both "/" and the null character become "_"; GetValidPath keeps "/" as
			// a separator and replaces only the null.
			Assert.Equal("a_b_c", FileHelper.GetValidFileName("a/b\0c"));
			Assert.Equal("a/b_c", FileHelper.GetValidPath("a/b\0c"));
		}

		[Fact]
		public void RemoveLegacyDosPathRenamesDeviceNames()
		{
			// A device name loses its last character to "_": "CON" becomes "CO_", "com1" becomes
			// "com_" with its case kept, "LPT2" becomes "LPT_"; an ordinary name passes through.
			Assert.Equal("dir/CO_", FileHelper.RemoveLegacyDosPath("dir/CON"));
			Assert.Equal("dir/com_", FileHelper.RemoveLegacyDosPath("dir/com1"));
			Assert.Equal("dir/LPT_", FileHelper.RemoveLegacyDosPath("dir/LPT2"));
			Assert.Equal("dir/file.txt", FileHelper.RemoveLegacyDosPath("dir/file.txt"));
		}

		[Fact]
		public void GetRelativePathInsideFolder()
		{
			string file = Path.Combine(root, "Sub", "File.txt");

			// The result is the part below the folder, the same with or without a trailing
			// separator on the folder.
			Assert.Equal(Path.Combine("Sub", "File.txt"), FileHelper.GetRelativePath(file, root));
			Assert.Equal(Path.Combine("Sub", "File.txt"), FileHelper.GetRelativePath(file, root + "/"));
			Assert.Throws<ArgumentException>(() => FileHelper.GetRelativePath(null, root));
			// A folder passed as the file, null, or a 301-character path each throw
			// ArgumentException; Assert.Throws matches the exact type, so a blank folder must
			// throw ArgumentNullException itself.
			Assert.Throws<ArgumentException>(() => FileHelper.GetRelativePath(root + "/", root));
			Assert.Throws<ArgumentException>(() => FileHelper.GetRelativePath("/" + new string('a', 300), root));
			Assert.Throws<ArgumentNullException>(() => FileHelper.GetRelativePath(file, " "));
		}

		[Fact]
		public void DeleteFilesByPattern()
		{
			string sub = Directory.CreateDirectory(Path.Combine(root, "sub")).FullName;
			File.WriteAllText(Path.Combine(root, "a.txt"), "");
			File.WriteAllText(Path.Combine(root, "b.log"), "");
			File.WriteAllText(Path.Combine(sub, "c.txt"), "");

			// With recursion off only top-level matches go: "c.txt" in the subfolder stays, and
			// "b.log" does not match the pattern.
			Assert.True(FileHelper.DeleteFiles(root, "*.txt", false));
			Assert.False(File.Exists(Path.Combine(root, "a.txt")));
			Assert.True(File.Exists(Path.Combine(sub, "c.txt")));
			Assert.True(File.Exists(Path.Combine(root, "b.log")));

			Assert.True(FileHelper.DeleteFiles(root, "*.txt", true));
			Assert.False(File.Exists(Path.Combine(sub, "c.txt")));
			// A folder that does not exist counts as success and returns true.
			Assert.True(FileHelper.DeleteFiles(Path.Combine(root, "missing"), "*", true));

			Assert.True(FileHelper.DeleteFile(Path.Combine(root, "b.log")));
			Assert.False(File.Exists(Path.Combine(root, "b.log")));
		}

		[Fact]
		public void HasAttributesNeedsAllOfThem()
		{
			string hidden = Path.Combine(root, ".hidden");
			// The fact relies on the runtime reporting a dot-prefixed name as hidden, as Mono does
			// on Unix.
			File.WriteAllText(hidden, "");
			File.WriteAllText(Path.Combine(root, "plain"), "");

			Assert.True(FileHelper.HasAttributes(hidden, FileAttributes.Hidden));
			Assert.False(FileHelper.HasAttributes(Path.Combine(root, "plain"), FileAttributes.Hidden));
			// Every flag in the mask must be set: the file is hidden but not read-only, so the
			// combined mask gives false.
			Assert.False(FileHelper.HasAttributes(hidden, FileAttributes.Hidden | FileAttributes.ReadOnly));
		}

		[Fact]
		public void GetDataFolderIsUnderCompanyAndProduct()
		{
			// The product part is expected to be the name of the folder that holds the FileHelper
			// assembly; the user and common roots then get the same two subfolders.
			string product = Path.GetFileName(Path.GetDirectoryName(typeof(FileHelper).Assembly.Location));
			string userRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string commonRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

			Assert.Equal(Path.Combine(userRoot, "Lorrovik", product), FileHelper.GetDataFolder(false));
			Assert.Equal(Path.Combine(commonRoot, "Lorrovik", product), FileHelper.GetDataFolder(true));
		}
	}
}
