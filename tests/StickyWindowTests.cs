/*
 * Shows real forms that restore their layout in Load and store it in FormClosing, then checks that
 * a second form of the same type gets back its location, size, state, column widths and splitter
 * distance. Stored names start with the form's full type name; owned forms use a "relative "
 * prefix, and controls add their Name. Forget deletes these names before each fact, and Show is
 * needed so Load runs.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace VelviVex.Tests
{
	public class StickyWindowTests
	{
		/// <summary>
		/// A form as a program writes it: restored in Load, stored in FormClosing.
		/// </summary>
		public class PlacedForm : Form
		{
			/// <summary>
			/// The Names "files" and "split" become part of the stored value names, such as
			/// ".files.Column_0".
			/// </summary>
			public readonly ListView List = new ListView { Name = "files", View = View.Details, Dock = DockStyle.Fill };
			public readonly SplitContainer Split = new SplitContainer { Name = "split", Dock = DockStyle.Fill };
			public FormWindowState LoadedState;

			public PlacedForm(Point location)
			{
				// Manual placement makes the constructor's location the starting point, so a
				// restored location is visible as a change.
				StartPosition = FormStartPosition.Manual;
				Location = location;
				Size = new Size(400, 300);
				List.Columns.Add("Name", 100);
				List.Columns.Add("Size", 60);
				Split.Panel1.Controls.Add(List);
				Controls.Add(Split);
				Load += (sender, e) =>
				{
					StickyWindow.Restore(this);
					// Captured right after Restore so the fact sees the state Restore set.
					LoadedState = WindowState;
				};
				FormClosing += (sender, e) => StickyWindow.Store(this);
			}
		}

		public class OwnedForm : PlacedForm
		{
			public OwnedForm(Form owner, Point location)
				: base(location)
			{
				Owner = owner;
			}
		}

		private static void Forget(string id)
		{
			RegistryHelper.DeleteValue(new[] { id + " X", id + " Y", "relative " + id + " X", "relative " + id + " Y" }, StickyPoint.RegistryKeyPath);
			RegistryHelper.DeleteValue(new[] { id + " Width", id + " Height" }, StickySize.RegistryKeyPath);
			RegistryHelper.DeleteValue(new[] { id, id + ".files.Column_0", id + ".files.Column_1", id + ".split" }, StickyInt.RegistryKeyPath);
		}

		private static PlacedForm Show(PlacedForm form)
		{
			form.Show();
			return form;
		}

		[Fact]
		public void PlacementColumnsAndSplitterComeBack()
		{
			Forget(typeof(PlacedForm).FullName);
			PlacedForm first = Show(new PlacedForm(new Point(100, 100)));
			first.Location = new Point(150, 120);
			first.Size = new Size(500, 350);
			first.List.Columns[0].Width = 140;
			first.List.Columns[1].Width = 80;
			first.Split.SplitterDistance = 170;
			// Closing raises FormClosing, which stores the layout for the next form.
			first.Close();

			// Built at (0, 0), so any match below comes from the restore.
			PlacedForm second = Show(new PlacedForm(new Point(0, 0)));
			Assert.Equal(new Point(150, 120), second.Location);
			Assert.Equal(new Size(500, 350), second.Size);
			Assert.Equal(140, second.List.Columns[0].Width);
			Assert.Equal(80, second.List.Columns[1].Width);
			Assert.Equal(170, second.Split.SplitterDistance);
			second.Close();
		}

		[Fact]
		public void MaximizedFormComesBackMaximized()
		{
			string id = typeof(PlacedForm).FullName;
			Forget(id);
			Show(new PlacedForm(new Point(100, 100))).Close();
			// Mono reads a shown form's state back from the window manager, and none runs under
			// Xvfb, so the maximized state is stored as a run on Windows stores it.
			new StickyInt(id, 0).Value = (int)FormWindowState.Maximized;

			PlacedForm second = Show(new PlacedForm(new Point(0, 0)));
			Assert.Equal(FormWindowState.Maximized, second.LoadedState);
			second.Close();
			new StickyInt(id, 0).Value = (int)FormWindowState.Maximized;
			// With MaximizeBox off the stored maximized state is not applied and the form loads
			// Normal.
			PlacedForm fixedSize = Show(new PlacedForm(new Point(0, 0)) { MaximizeBox = false });
			Assert.Equal(FormWindowState.Normal, fixedSize.LoadedState);
			fixedSize.Close();
		}

		[Fact]
		public void OwnedFormKeepsItsOffsetFromItsOwner()
		{
			Forget(typeof(OwnedForm).FullName);
			Form owner = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(200, 200) };
			owner.Show();
			// The owned form sits 60 right and 30 below its owner at (200, 200); after the owner
			// moves to (300, 250) the same offset gives (360, 280).
			PlacedForm owned = Show(new OwnedForm(owner, new Point(260, 230)));
			owned.Close();

			owner.Location = new Point(300, 250);
			owned = Show(new OwnedForm(owner, new Point(0, 0)));
			Assert.Equal(new Point(360, 280), owned.Location);
			owned.Close();
			owner.Close();
		}

		[Fact]
		public void FormOffEveryScreenIsCentered()
		{
			Forget(typeof(PlacedForm).FullName);
			PlacedForm first = Show(new PlacedForm(new Point(100, 100)));
			first.Location = new Point(-5000, -5000);
			first.Close();

			PlacedForm second = Show(new PlacedForm(new Point(0, 0)));
			Rectangle screen = Screen.PrimaryScreen.WorkingArea;
			// At -5000 the stored location is on no screen, so the form is centred in the primary
			// working area: for a 1920-wide area at X 0, Left is (1920 - 400) / 2 = 760.
			Assert.Equal(screen.X + (screen.Width - 400) / 2, second.Left);
			Assert.Equal(screen.Y + (screen.Height - 300) / 2, second.Top);
			second.Close();
		}
	}
}
