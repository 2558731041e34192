using System;
using System.Windows.Forms;
using VelviVex;

namespace Example
{
	/// <summary>
	/// A main form that comes back where it was left and counts its runs.
	/// </summary>
	public class MainForm : Form
	{
		private StickyInt runCount = new StickyInt("Example run count", 0);

		public MainForm()
		{
			runCount.Value = runCount.Value + 1;
			Text = string.Format("VelviVex example: run {0}", runCount.Value);
			Load += (sender, e) => StickyWindow.Restore(this);
			FormClosing += (sender, e) => StickyWindow.Store(this);
		}

		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
