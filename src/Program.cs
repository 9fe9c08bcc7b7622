/*
 * Enables visual styles and runs MainForm on an STA thread until the window closes.
 */
using System;
using System.Windows.Forms;

namespace BatteryGadget
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
