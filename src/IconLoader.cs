/*
 * Loads one icon from an executable or DLL resource through the Win32 shell and returns it as a
 * managed Icon. GetIconFromEXEDLL extracts both the large and the small version of the icon at the
 * given index and copies each into managed memory. It then frees both native handles and returns
 * the size the caller asked for, or null if any step throws.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BatteryGadget
{
    public class IconLoader
    {
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int ExtractIconEx(
            [MarshalAs(UnmanagedType.LPTStr)]
            string file,
            int index,
            out IntPtr largeIconHandle,
            out IntPtr smallIconHandle,
            int icons);

        [DllImport("User32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static Icon GetIconFromEXEDLL(string path, int iconIndex, bool bigSize = true)
        {
            try
            {
                Icon[] i = new Icon[2];
                IntPtr large = System.IntPtr.Zero;
                IntPtr small = System.IntPtr.Zero;
                ExtractIconEx(path, iconIndex, out large, out small, 1);
                try
                {
                    // Clone makes a copy that stays valid after the native handles are destroyed
                    // in the finally block.
                    i[0] = Icon.FromHandle(large).Clone() as Icon;
                    i[1] = Icon.FromHandle(small).Clone() as Icon;
                }
                finally
                {
                    // Both handles are freed even though only one size is returned, and even when
                    // a copy fails, otherwise the unused or the extracted one would leak.
                    DestroyIcon(large);
                    DestroyIcon(small);
                }
                if (bigSize) return i[0];
                else return i[1];
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
