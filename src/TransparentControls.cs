using System;
using System.Windows.Forms;

namespace BatteryGadget
{
	/// <summary>
	/// Parts of a BatteryStatus row: like the row itself, they answer WM_NCHITTEST with
	/// HTTRANSPARENT, so a press falls through to the window beneath.
	/// </summary>
	public class TransparentPicturebox : PictureBox
	{
		protected override void WndProc(ref Message m)
		{
			if (!TransparentLabel.HitTransparent(ref m))
			{
				base.WndProc(ref m);
			}
		}
	}

	public class TransparentLabel : Label
	{
		private const int HTTRANSPARENT = -1;

		private const int WM_NCHITTEST = 132;

		internal static bool HitTransparent(ref Message m)
		{
			if (m.Msg == WM_NCHITTEST)
			{
				m.Result = (IntPtr)HTTRANSPARENT;
				return true;
			}
			return false;
		}

		protected override void WndProc(ref Message m)
		{
			if (!HitTransparent(ref m))
			{
				base.WndProc(ref m);
			}
		}
	}
}
