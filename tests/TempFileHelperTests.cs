/*
 * TempFileHelper keeps a folder under the temp path, creates uniquely named files there, counts
 * them and removes everything on Dispose; static helpers delete single temp files and whole
 * folders. Facts check naming, counting, the state after disposal and refusal of blank names.
 */
using System;
using System.IO;
using Xunit;

namespace VelviVex.Tests
{
	public class TempFileHelperTests
	{
		[Fact]
		public void TempFilesLiveAndDieWithTheHelper()
		{
			string folder;
			using (TempFileHelper helper = new TempFileHelper("/My Temp"))
			{
				folder = helper.FolderPath;
				// The helper's folder is one level below a fixed folder in the temp path.
				Assert.Equal(Path.Combine(Path.GetTempPath(), "EVBEDEX"), Path.GetDirectoryName(folder));
				// The leading "/" is not part of the name the helper's text starts with.
				Assert.StartsWith("My Temp", helper.ToString());
				Assert.True(Directory.Exists(folder));

				string first = helper.CreateFile("a/b.txt");
				string second = helper.CreateFile("a/b.txt");
				// "/" becomes "_", and a repeated name gets " (1)" before the extension.
				Assert.Equal(Path.Combine(folder, "a_b.txt"), first);
				Assert.Equal(Path.Combine(folder, "a_b (1).txt"), second);
				Assert.Equal(2, helper.FileCount);

				Assert.True(helper.DeleteFile(first));
				Assert.False(File.Exists(first));
				Assert.Equal(1, helper.FileCount);

				// Disposing here and again at the end of the using block must both succeed;
				// afterwards the folder is gone and CreateFile throws InvalidOperationException.
				helper.Dispose();
				Assert.False(Directory.Exists(folder));
				Assert.Throws<InvalidOperationException>(() => helper.CreateFile("c.txt"));
			}
		}

		[Fact]
		public void StaticDeletesRemoveFilesAndFolders()
		{
			string folder = Path.Combine(Path.GetTempPath(), "VelviVexTempTest" + Guid.NewGuid().ToString("N"));
			string file = Path.Combine(folder, "sub", "ro.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "");
			new FileInfo(file).IsReadOnly = true;

			// A folder passed as a file gives false; a read-only file is still deleted, and
			// deleting it again returns true.
			Assert.False(TempFileHelper.DeleteTempFile(folder));
			Assert.True(TempFileHelper.DeleteTempFile(file));
			Assert.False(File.Exists(file));
			Assert.True(TempFileHelper.DeleteTempFile(file));

			File.WriteAllText(Path.Combine(folder, "x.txt"), "");
			// The folder goes with its subfolder and files.
			Assert.True(TempFileHelper.DeleteTempFolder(folder));
			Assert.False(Directory.Exists(folder));
		}

		[Fact]
		public void EmptyNamesAreRefused()
		{
			// A blank helper name and an empty file name both throw ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => new TempFileHelper(" "));
			using (TempFileHelper helper = new TempFileHelper("names"))
			{
				Assert.Throws<ArgumentOutOfRangeException>(() => helper.CreateFile(""));
			}
		}
	}
}
