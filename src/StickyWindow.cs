using System;
using System.Windows.Forms;
using System.Drawing;

namespace VelviVex
{
	/// <summary>
	/// Use sticky values to store and retrieve window state from one application run to the next.
	/// </summary>
	public abstract class StickyWindow
	{
		/// <summary>
		/// Store the form's state as sticky values.
		/// </summary>
		/// <param name="form"></param>
		public static void Store(Form form)
		{
			// Location is saved for every form, size only for sizable ones.
			SaveLocation(form);
			if (IsSizable(form))
			{
				SaveSize(form);
			}
			SaveWindowState(form);
			// Walks the whole control tree from the form, saving column widths and splitter
			// positions.
			SaveControlStates(form, form);
		}


		/// <summary>
		/// Load the form's state form saved sticky values.
		/// </summary>
		/// <param name="form"></param>
		public static void Restore(Form form)
		{
			// Size is applied before the visibility check so centering uses the restored
			// dimensions.
			LoadLocation(form);
			if (IsSizable(form))
			{
				LoadSize(form);
			}
			// Checked before the window state is applied, while the form still has its normal
			// bounds.
			EnsureWindowVisible(form);
			LoadWindowState(form);
			LoadControlStates(form, form);
		}


		/// <summary>
		/// Restore the location of the specified form from the sticky values.
		/// </summary>
		/// <param name="form"></param>
		public static void RestoreLocation(Form form)
		{
			LoadLocation(form);
			EnsureWindowVisible(form);
		}


		/// <summary>
		/// Restore the size and window state of the form from the saved sticky values.
		/// The size and window state will be assigned in two steps to ensure a consist state.
		/// </summary>
		/// <param name="form"></param>
		public static void RestoreSize(Form form)
		{
			// This must come first
			LoadSize(form);
			// Runs between size and state so a restored size that is off screen is centered before
			// maximizing.
			EnsureWindowVisible(form);
			// This must come second
			LoadWindowState(form);
		}


		/// <summary>
		/// Generate the unique ID to use when storing window state.
		/// </summary>
		/// <param name="form"></param>
		/// <remarks>
		/// The ID is generated from the form's type.
		/// </remarks>
		/// <returns></returns>
		private static string MakeID(Form form)
		{
			// Keyed by type name, so every instance of the same form class shares one stored
			// placement.
			return form.GetType().FullName;
		}


		/// <summary>
		/// Generate the unique ID to use when storing list view column widths.
		/// The ID is generated from the ID of the owning form and the list view itself.
		/// </summary>
		/// <param name="listView"></param>
		/// <param name="column"></param>
		/// <remarks>
		/// Sticky values are stored per individual colunm, and column widths
		/// are keyed by the index of the column in the list view.
		/// </remarks>
		/// <returns></returns>
		private static string MakeID(Form form, ListView listView, ColumnHeader column)
		{
			// Example: form type App.MainForm, list view "files", column 2 gives
			// "App.MainForm.files.Column_2". Reordering or unnamed list views change or collide
			// keys.
			return string.Format("{0}.{1}.Column_{2}", MakeID(form), listView.Name, column.Index);
		}


		/// <summary>
		/// Generate the unique ID to use when storing splitter positions.
		/// The ID is generated from the ID of the owning form and the splitter itself.
		/// </summary>
		/// <param name="form"></param>
		/// <param name="splitter"></param>
		/// <returns></returns>
		private static string MakeID(Form form, SplitContainer splitter)
		{
			// Two splitters with the same Name on one form share a stored position.
			return string.Format("{0}.{1}", MakeID(form), splitter.Name);
		}


		/// <summary>
		/// Save the specified form's location as sticky values.
		/// </summary>
		/// <param name="form"></param>
		/// <remarks>
		/// If the form is minimized or maximized, the "normal" (restored) bounds are saved instead
		/// of the form's current (minimized or maximized) bounds. This ensures that the non-restored
		/// window state is not stored.
		/// 
		/// If the form has a parent (an owner) its position is also recorded as well as the
		/// relative position between the form and its owner.
		/// </remarks>
		private static void SaveLocation(Form form)
		{
			string id = MakeID(form);
			// RestoreBounds is used for minimized or maximized forms so the saved location is the
			// normal one.
			Point location = form.WindowState == FormWindowState.Normal ? form.Location : form.RestoreBounds.Location;
			StickyPoint pt = new StickyPoint(id, location);
			pt.Value = location;
			Form owner = form.Owner;
			if (owner != null)
			{
				// The owner's normal location is used too, keeping the offset valid whatever state
				// the owner is in.
				Point ownerLocation = owner.WindowState == FormWindowState.Normal ? owner.Location : owner.RestoreBounds.Location;
				Point relativeToOwner = new Point(location.X - ownerLocation.X, location.Y - ownerLocation.Y);
				// The "relative " prefix keeps the offset separate from the form's absolute
				// location under the same type ID.
				StickyPoint ptRelative = new StickyPoint("relative " + id, relativeToOwner);
				ptRelative.Value = relativeToOwner;
			}
		}


		/// <summary>
		/// Load the form's saved location.
		/// </summary>
		/// <param name="form"></param>
		private static void LoadLocation(Form form)
		{
			string id = MakeID(form);
			Form owner = form.Owner;
			if (owner == null)
			{
				StickyPoint pt = new StickyPoint(id, form.Location);
				form.Location = pt.Value;
			}
			else
			{
				Point ownerLocation = owner.WindowState == FormWindowState.Normal ? owner.Location : owner.RestoreBounds.Location;
				// The current offset is only the default used when nothing has been stored.
				Point relativeToOwner = new Point(form.Location.X - ownerLocation.X, form.Location.Y - ownerLocation.Y);
				StickyPoint ptRelative = new StickyPoint("relative " + id, relativeToOwner);
				relativeToOwner = ptRelative.Value;
				// Example: stored offset (40, 30) with owner at (100, 200) places the form at
				// (140, 230); the absolute saved location is ignored when there is an owner.
				form.Location = new Point(relativeToOwner.X + ownerLocation.X, relativeToOwner.Y + ownerLocation.Y);
			}
		}


		/// <summary>
		/// Save the form's size as sticky values.
		/// </summary>
		/// <param name="form"></param>
		/// <remarks>
		/// If the form is minimized or maximized, the "normal" (restored) bounds are saved instead
		/// of the form's current (minimized or maximized) bounds. This ensures that the non-restored
		/// window state is not stored.
		/// </remarks>
		private static void SaveSize(Form form)
		{
			string id = MakeID(form);
			// Normal size is saved even when minimized or maximized, so restoring does not bring
			// back maximized bounds as the normal size.
			Size size = form.WindowState == FormWindowState.Normal ? form.Size : form.RestoreBounds.Size;
			StickySize sz = new StickySize(id, size);
			sz.Value = size;
		}


		/// <summary>
		/// Load the form's saved size. This should be called before attempting to set the 
		/// window state to maximized so that the form will appear to "unmaximize" normally
		/// when maximized by the user.
		/// </summary>
		/// <param name="form"></param>
		private static void LoadSize(Form form)
		{
			StickySize sz = new StickySize(MakeID(form), form.Size);
			// Setting Size here before the state lets a later maximize unmaximize back to this
			// size.
			form.Size = sz.Value;
		}


		/// <summary>
		/// Save the window state as sticky values.
		/// </summary>
		/// <param name="form"></param>
		private static void SaveWindowState(Form form)
		{
			string id = MakeID(form);
			// The enum is stored as its integer value; any unknown stored number falls to the
			// default branch.
			int value = (int)form.WindowState;
			StickyInt stick = new StickyInt(id, (int)form.WindowState);
			stick.Value = value;
		}


		/// <summary>
		/// Load the form's saved window state. This method must be called as the second step
		/// in a process that includes calling LoadSize() as the first step. If the form has been
		/// saved as maximized, but the form being restored has MaximizeBox set to false, it will be
		/// restored to its normal size.
		/// </summary>
		/// <param name="form"></param>
		private static void LoadWindowState(Form form)
		{
			StickyInt stick = new StickyInt(MakeID(form), (int)form.WindowState);
			FormWindowState state = (FormWindowState)stick.Value;
			switch (state)
			{
				// A saved minimized state is not reapplied, so the form keeps its current state.
				case FormWindowState.Minimized:
					// do nothing
					break;
				case FormWindowState.Maximized:
					// Forms without a maximize box stay as they are rather than being forced
					// maximized.
					if (form.MaximizeBox)
					{
						form.WindowState = FormWindowState.Maximized;
					}
					break;
				default:
					form.WindowState = FormWindowState.Normal;
					break;
			}
		}


		////////////////////////////////////////////////////////////////////////////////////////////////////


		private static void SaveControlStates(Form form, Control parent)
		{
			// Not else-if: a control matching both checks would be handled twice, and children are
			// always visited.
			if (parent is ListView)
			{
				StoreListViewState(form, parent as ListView);
			}
			if (parent is SplitContainer)
			{
				SaveSplitterState(form, parent as SplitContainer);
			}
			foreach (Control child in parent.Controls)
			{
				SaveControlStates(form, child);
			}
		}


		private static void LoadControlStates(Form form, Control parent)
		{
			if (parent is ListView)
			{
				LoadListViewState(form, parent as ListView);
			}
			if (parent is SplitContainer)
			{
				LoadSplitterState(form, parent as SplitContainer);
			}
			foreach (Control child in parent.Controls)
			{
				LoadControlStates(form, child);
			}
		}


		private static void StoreListViewState(Form form, ListView listView)
		{
			foreach (ColumnHeader column in listView.Columns)
			{
				StickyInt stick = new StickyInt(MakeID(form, listView, column), column.Width);
				stick.Value = column.Width;
			}
		}


		private static void LoadListViewState(Form form, ListView listView)
		{
			foreach (ColumnHeader column in listView.Columns)
			{
				StickyInt stick = new StickyInt(MakeID(form, listView, column), column.Width);
				// Stored widths are applied by column index, so a column order change assigns
				// widths to different columns.
				column.Width = stick.Value;
			}
		}


		private static void SaveSplitterState(Form form, SplitContainer splitter)
		{
			StickyInt stick = new StickyInt(MakeID(form, splitter), splitter.SplitterDistance);
			stick.Value = splitter.SplitterDistance;
		}


		private static void LoadSplitterState(Form form, SplitContainer splitter)
		{
			StickyInt stick = new StickyInt(MakeID(form, splitter), splitter.SplitterDistance);
			// A stored distance outside the splitter's current allowed range can make this
			// assignment throw.
			splitter.SplitterDistance = stick.Value;
		}


		////////////////////////////////////////////////////////////////////////////////////////////////////


		private static bool IsSizable(Form form)
		{
			switch (form.FormBorderStyle)
			{
				// None counts as sizable, so borderless forms have their size saved and restored.
				case FormBorderStyle.None:
				case FormBorderStyle.Sizable:
				case FormBorderStyle.SizableToolWindow:
					return true;
			}

			return false;
		}


		/// <summary>
		/// Center the form on the screen if it is out of the visible area.
		/// </summary>
		/// <param name="window"></param>
		/// <remarks>
		/// The form must be within ten pixels of a "visible" screen in order for the original
		/// location to be maintained. "Visible" here means that it is on a monitor that could be
		/// a secondary monitor and does not have to be the main monitor on which the desktop
		/// is displayed.
		/// </remarks>
		private static void EnsureWindowVisible(Form window)
		{
			foreach (Screen screen in Screen.AllScreens)
			{
				if (WindowIsVisible(window, screen.WorkingArea))
				{
					return;
				}
			}

			Rectangle screenArea = Screen.PrimaryScreen.WorkingArea;
			// Example: a working area at (0, 0) sized 1920x1040 and a 800x600 window gives left
			// 560, top 220.
			int left = screenArea.X + (screenArea.Width - window.Width) / 2;
			int top = screenArea.Y + (screenArea.Height - window.Height) / 2;
			// Only the top is clamped, so a window taller than the screen keeps its title area on
			// screen; a wider one can start left of the screen.
			top = Math.Max(screenArea.Y, top);
			window.Location = new Point(left, top);
		}


		/// <summary>
		/// Determine whether the window is sufficiently visible on the screen.
		/// </summary>
		/// <param name="window"></param>
		/// <param name="screen"></param>
		/// <remarks>
		/// For a window to be sufficiently visible, it must overlap the screen horizontally
		/// and vertically by more than ten pixels. The top of the client area is used for the
		/// upper test so that the caption bar remains reachable.
		/// </remarks>
		/// <returns></returns>
		private static bool WindowIsVisible(Form window, Rectangle screen)
		{
			// test horizontal edges
			bool horzOk = window.Right - screen.Left > 10 && screen.Right - window.Left > 10;

			// get an offset amount using the client rect
			int offset = window.RectangleToScreen(window.ClientRectangle).Top;

			// test vertical edges
			bool vertOk = screen.Bottom - window.Top > 10 && offset - screen.Top > 10;

			return horzOk && vertOk;
		}
	}
}
