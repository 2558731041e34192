/*
 * Checks that each sticky value type stores its value in the registry under its id, so a new
 * object with that id reads what another wrote and falls back to its default only when nothing is
 * stored. Each fact first deletes the names it uses; points and sizes are stored as two values,
 * the id plus " X" and " Y" or " Width" and " Height".
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace VelviVex.Tests
{
	public class StickyValueTests
	{
		[Fact]
		public void StickyBoolKeepsItsValue()
		{
			RegistryHelper.DeleteValue("test flag", StickyBool.RegistryKeyPath);

			StickyBool flag = new StickyBool("test flag", true);
			Assert.True(flag.Value);
			flag.Value = false;
			// The default true is ignored because false is now stored.
			Assert.False(new StickyBool("test flag", true).Value);
		}

		[Fact]
		public void StickyIntKeepsItsValueUnderTheTrimmedId()
		{
			RegistryHelper.DeleteValue("test count", StickyInt.RegistryKeyPath);

			StickyInt count = new StickyInt("test count", 7);
			Assert.Equal(7, count.Value);
			count.Value = 42;
			// Spaces around the id are trimmed, so "  test count " reads the value written under
			// "test count".
			Assert.Equal(42, new StickyInt("  test count ", 7).Value);
		}

		[Fact]
		public void StickyStringKeepsItsValueUntilCleared()
		{
			RegistryHelper.DeleteValue("test name", StickyString.RegistryKeyPath);

			StickyString name = new StickyString("test name", "default");
			Assert.Equal("default", name.Value);
			name.Value = "kept";
			StickyString again = new StickyString("test name", "default");
			Assert.Equal("kept", again.Value);
			// Clear removes the stored value, and the first object then reads its own default, so
			// Value is read afresh rather than kept from construction.
			again.Clear();
			Assert.Equal("default", name.Value);
		}

		[Fact]
		public void StickyPointKeepsItsValue()
		{
			RegistryHelper.DeleteValue(new[] { "test point X", "test point Y" }, StickyPoint.RegistryKeyPath);

			StickyPoint point = new StickyPoint("test point", new Point(1, 2));
			Assert.Equal(new Point(1, 2), point.Value);
			point.Value = new Point(-30, 40);
			Assert.Equal(new Point(-30, 40), new StickyPoint("test point", Point.Empty).Value);
		}

		[Fact]
		public void StickySizeKeepsItsValue()
		{
			RegistryHelper.DeleteValue(new[] { "test size Width", "test size Height" }, StickySize.RegistryKeyPath);

			StickySize size = new StickySize("test size", new Size(3, 4));
			Assert.Equal(new Size(3, 4), size.Value);
			size.Value = new Size(300, 400);
			Assert.Equal(new Size(300, 400), new StickySize("test size", Size.Empty).Value);
		}

		[Fact]
		public void NullOrBlankIdIsRefused()
		{
			// A null id gives ArgumentNullException and a blank one ArgumentException.
			Assert.Throws<ArgumentNullException>(() => new StickyBool(null, false));
			Assert.Throws<ArgumentException>(() => new StickyInt(" ", 0));
		}

		[Fact]
		public void StickyPathKeepsFoldersOnly()
		{
			RegistryHelper.DeleteValue(new[] { "test path", "test path copy" }, StickyPath.RegistryKeyPath);
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "VelviVexStickyPath")).FullName;
			string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

			// With nothing stored the value is the special folder combined with the relative part.
			StickyPath path = new StickyPath("test path", Environment.SpecialFolder.ApplicationData, Path.Combine("App", "Data"));
			Assert.Equal(Path.Combine(appData, "App", "Data"), path.Value);

			path.Value = folder;
			Assert.Equal(folder, new StickyPath("test path", Environment.SpecialFolder.ApplicationData).Value);
			// A file path keeps only its folder: the value becomes the "sub" folder even though it
			// was never created.
			path.Value = Path.Combine(folder, "sub", "file.txt");
			Assert.Equal(Path.Combine(folder, "sub"), path.Value);

			// The constructor taking another StickyPath uses its value as default; the copy has
			// its own id, so setting it leaves the original unchanged.
			StickyPath copy = new StickyPath("test path copy", path);
			Assert.Equal(Path.Combine(folder, "sub"), copy.Value);
			copy.Value = appData;
			Assert.Equal(Path.Combine(folder, "sub"), path.Value);
		}
	}
}
