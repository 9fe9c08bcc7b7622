/*
 * Each test builds a Gadget over a chosen start state (settings JSON, registry port, devices
 * file), then drives the form through its private handlers by reflection. Timer ticks and menu
 * clicks are fired directly instead of being waited for. Linked-mode tests raise a MonitorApi that
 * answers with a device list, and stand-alone tests write a devices file for the Windows Runtime
 * stub. Dialogs are answered by steps queued before the call that opens them. Results are checked
 * on visible rows, tray text, timers, the registry and the settings file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Norletix.Tools.Data;
using Xunit;

namespace BatteryGadget.Tests
{
    /// <summary>One test for each job of shared/jobs.md, through MainForm as Program starts it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Written as the settings file by Gadget, it turns stand-alone mode off, so the form polls
        /// the HTTP API.
        /// </summary>
        public const string Linked = "{\"booleans\":{\"STAND_ALONE_MODE\":false}}";
        // Mouse shows; Keyboard is at 0 %, Headset is not connected, Pen is named only in linked mode.
        public const string FourDevices = "{\"devices\":[{\"name\":\"Mouse\",\"connected\":true,\"level\":80,\"icon\":null},"
            + "{\"name\":\"Keyboard\",\"connected\":true,\"level\":0},{\"name\":\"Headset\",\"connected\":false,\"level\":50},"
            + "{\"name\":\"%PEN%\",\"connected\":true,\"level\":30}]}";

        [Fact]
        public void Job1_LinkedMode_ListsTheToolsDevicesAndSaysNoDeviceWithoutIt()
        {
            using (var api = new MonitorApi(FourDevices.Replace("%PEN%", "Pen")))
            using (var g = new Gadget(Linked).Start())
            {
                Gadget.Pump(() => g.Rows.Length > 0);
                // With default settings, Keyboard at 0 % and the disconnected Headset are not
                // shown, leaving two of the four.
                Assert.Equal(new[] { "Mouse 80%", "Pen 30%" }, g.RowTexts);
                // Each shown device adds a "level% : name" line ending in CRLF, including the
                // last.
                Assert.Equal("80% : Mouse\r\n30% : Pen\r\n", g.TrayText);
                Assert.Null(g.Message);

                // Closing the listener makes the next poll fail to connect.
                api.Dispose();
                // The tick is fired directly instead of waiting for the 5000 ms interval.
                g.Call("timer_main_Tick", null, EventArgs.Empty);
                Gadget.Pump(() => g.Message == "no device");
                Assert.Equal("no device", g.TrayText);
                Timer poll = Gadget.Get<Timer>(g.Form, "timer_main");
                // After the failure, polling goes on at the same 5000 ms interval.
                Assert.True(poll.Enabled);
                Assert.Equal(5000, poll.Interval);
            }
        }

        [Fact]
        public void Job2_StandAlone_ReadsLevelsFromTheLeDevices()
        {
            // The empty name is the stub's device not yet named; it and the two hidden devices
            // leave only Mouse.
            string file = Gadget.DevicesFile(FourDevices.Replace("%PEN%", ""));
            using (var g = new Gadget(devices: file).Start())
            {
                Gadget.Pump(() => g.Rows.Length > 0);
                Assert.Equal(new[] { "Mouse 80%" }, g.RowTexts);
                Assert.Equal("80% : Mouse\r\n", g.TrayText);
                Assert.Null(g.Message);

                // The file is rewritten in place: Pen gets its name and Mouse goes from 80 to 55,
                // the only "80" in the text.
                Gadget.DevicesFile(FourDevices.Replace("%PEN%", "Pen").Replace("80", "55"), file);
                BleDeviceManager manager = Gadget.Get<BleDeviceManager>(g.Form, "bleDeviceManager");
                // Waits for the stub watcher, which reads the file about once a second, to report
                // all four devices before the tick reads their levels.
                Gadget.Pump(() => manager.GetBluetoothLEDeviceDisplays().Length == 4);
                g.Call("timer_ble_Tick", null, EventArgs.Empty);
                Gadget.Pump(() => g.Rows.Length == 2);
                Assert.Equal(new[] { "Mouse 55%", "Pen 30%" }, g.RowTexts);
            }
        }

        [Fact]
        public void Job3_DisplayRules_FollowTheSettings()
        {
            // These settings show disconnected and zero-level devices and drop repeated names, and
            // also turn on dark mode, topmost and the DWM option.
            string settings = "{\"booleans\":{\"STAND_ALONE_MODE\":false,\"VISIBLE_NOCONNECT\":true,\"VISIBLE_ZERO\":true,"
                + "\"VISIBLE_UNIQUE\":true,\"DARK_MODE\":true,\"TOP_MOST\":true,\"VISIBLE_COLOR_METER\":false,\"WINDOW_DWM\":true}}";
            using (new MonitorApi(FourDevices.Replace("%PEN%", "Mouse")))
            using (var g = new Gadget(settings).Start())
            {
                Gadget.Pump(() => g.Rows.Length > 0);
                // The second "Mouse" (30 %) is dropped as a duplicate, and Keyboard and Headset
                // now show, giving three rows.
                Assert.Equal(new[] { "Mouse 80%", "Keyboard 0%", "Headset 50%" }, g.RowTexts);
                Assert.True(g.Form.TopMost);
                Assert.Equal(SystemColors.ControlDarkDark, g.Form.BackColor);
                Assert.Equal(SystemColors.ControlDark, g.Rows[0].BackColor);
                // The form's height follows the row count; for example, 30 px rows give 6 + 36 × 3
                // + 2 = 116.
                Assert.Equal(6 + (g.Rows[0].Height + 6) * 3 + 2, g.Form.Height);
                // Forces an immediate paint, so the drawing code for these settings runs inside
                // the test.
                g.Form.Refresh();
            }
        }

        [Fact]
        public void Job4_SettingsDialog_OkAppliesAndSwitchesSourceCancelKeeps()
        {
            using (var g = new Gadget().Start())
            {
                // Two steps: this one answers the settings dialog, and CloseMessage then closes
                // the message box that appears because no monitor tool is running.
                g.OnDialogs(dialog =>
                {
                    Assert.False(Gadget.Get<CheckBox>(dialog, "checkBox_ble").Checked);
                    Assert.False(Gadget.Get<CheckBox>(dialog, "checkBox_darkmode").Checked);
                    Gadget.Get<CheckBox>(dialog, "checkBox_ble").Checked = true;
                    Gadget.Get<CheckBox>(dialog, "checkBox_darkmode").Checked = true;
                    Gadget.Get<Button>(dialog, "button_ok").PerformClick();
                }, g.CloseMessage);
                // The handler runs synchronously, and ShowDialog blocks inside it while the queued
                // steps act, so the asserts below see the outcome.
                g.Call("設定ToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.False(g.Settings.STAND_ALONE_MODE);
                Assert.True(g.Settings.DARK_MODE);
                Assert.True(Gadget.Get<Timer>(g.Form, "timer_main").Enabled);
                // Checking checkBox_ble clears STAND_ALONE_MODE and swaps timer_ble for
                // timer_main.
                Assert.False(Gadget.Get<Timer>(g.Form, "timer_ble").Enabled);
                Assert.Equal(new[] { "Bluetooth Battery Monitorを起動してください。" }, g.Messages);
                Assert.False(SaveDataManager.Load().GetBoolean("STAND_ALONE_MODE", true));

                // Cancel must leave both the in-memory setting and the saved file as the earlier
                // OK left them.
                g.OnDialogs(dialog =>
                {
                    Gadget.Get<CheckBox>(dialog, "checkBox_darkmode").Checked = false;
                    Gadget.Get<Button>(dialog, "button_cancel").PerformClick();
                });
                g.Call("設定ToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.True(g.Settings.DARK_MODE);
                Assert.True(SaveDataManager.Load().GetBoolean("DARK_MODE"));
            }
        }

        [Fact]
        public void Job5_StartAtLogin_WritesAndRemovesTheRunValue()
        {
            using (var g = new Gadget().Start())
            {
                // Each call queues one dialog step that sets the check box and presses OK.
                Action<bool> setStartup = on => g.OnDialogs(dialog =>
                {
                    Gadget.Get<CheckBox>(dialog, "checkBox_startup").Checked = on;
                    Gadget.Get<Button>(dialog, "button_ok").PerformClick();
                });
                setStartup(true);
                g.Call("設定ToolStripMenuItem_Click", null, EventArgs.Empty);
                // The Run value holds the executable's path under the product name.
                Assert.Equal(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(Gadget.RunKey).GetValue(Gadget.Product));

                setStartup(false);
                g.Call("設定ToolStripMenuItem_Click", null, EventArgs.Empty);
                // OpenSubKey finds the key because Reset created it; only the value is gone.
                Assert.Null(Registry.CurrentUser.OpenSubKey(Gadget.RunKey).GetValue(Gadget.Product));
            }
        }

        [Fact]
        public void Job6_FirstLinkedStart_WritesThePortAndAsksToStartOrRestartTheTool()
        {
            using (var g = new Gadget(Linked, apiServerPort: false))
            {
                // Queued before Start because the message appears while the form starts.
                g.OnDialogs(g.CloseMessage);
                g.Start();
                Assert.Equal(9876, Registry.CurrentUser.OpenSubKey(Gadget.ApiServerKey).GetValue("port"));
                Assert.Equal(new[] { "Bluetooth Battery Monitorを起動してください。" }, g.Messages);

                // A process named BattMonUI: a copy of sleep under that name.
                string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(dir);
                // Copying a program under the name BattMonUI makes GetProcessesByName find it; its
                // argument keeps it alive for 30 seconds.
                File.Copy("/bin/sleep", dir + "/BattMonUI");
                Process tool = Process.Start(new ProcessStartInfo(dir + "/BattMonUI", "30") { UseShellExecute = false });
                try
                {
                    Gadget.Pump(() => Process.GetProcessesByName("BattMonUI").Length > 0);
                    // With the tool running but the port key removed again, RegCheck returns false
                    // and shows the second message.
                    Registry.CurrentUser.DeleteSubKeyTree(Gadget.ApiServerKey);
                    g.OnDialogs(g.CloseMessage);
                    Assert.False((bool)g.Call("RegCheck"));
                    Assert.Equal("Bluetooth Battery Monitorを再起動してください。", g.Messages.Last());
                }
                finally
                {
                    // In a finally block, so the process is ended even when an assert fails.
                    tool.Kill();
                }
            }
        }

        [Fact]
        public void Job7_SettingsAndWindowBounds_PersistAcrossRuns()
        {
            Point moved;
            using (var g = new Gadget().Start())
            {
                moved = new Point(g.Form.Left + 30, g.Form.Top + 40);
                // A press at (5,5) and a move to (35,45) drag the form by (30,40), which the saved
                // Left then reflects.
                g.Form.MainForm_MouseDown(g.Form, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                g.Form.MainForm_MouseMove(g.Form, new MouseEventArgs(MouseButtons.Left, 0, 35, 45, 0));
                g.Form.MainForm_MouseUp(g.Form, new MouseEventArgs(MouseButtons.Left, 1, 35, 45, 0));
                Assert.Equal(moved.X, SaveDataManager.Load().Windows["MainForm.Left"]);

                // Changed only in memory; the exit handler below is what writes them to the file.
                g.Settings.VISIBLE_ZERO = true;
                g.Form.Width = 300;
                g.Call("終了ToolStripMenuItem_Click", null, EventArgs.Empty);
            }
            // A second form built over the saved file must come back at the dragged place, with
            // width 300 and the setting on.
            using (var again = new MainForm())
            {
                again.Show();
                Assert.Equal(moved, again.Location);
                Assert.Equal(300, again.Width);
                Assert.True(Gadget.Get<SettingData>(again, "settingData").VISIBLE_ZERO);
            }

            // Malformed JSON makes Load return fresh data, so the default passed to GetBoolean
            // comes back.
            File.WriteAllText(Gadget.SaveFile, "{ not json");
            Assert.True(SaveDataManager.Load().GetBoolean("STAND_ALONE_MODE", true));
        }

        [Fact]
        public void Job8_WindowHandling_DragResizeResetAndExit()
        {
            using (var g = new Gadget().Start())
            {
                g.Form.Location = new Point(100, 100);
                Control row = Gadget.Get<BatteryStatus[]>(g.Form, "status")[0];
                // A press at (10,10) and a move to (20,5) on a row move the form by (+10,-5): from
                // (100,100) to (110,95).
                Gadget.Call(row, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Gadget.Call(row, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 20, 5, 0));
                Assert.Equal(new Point(110, 95), g.Form.Location);

                Func<int, int, int> hit = (x, y) =>
                {
                    Point p = g.Form.PointToScreen(new Point(x, y));
                    // A WM_NCHITTEST message whose lParam packs the screen point as y in the high
                    // 16 bits and x in the low ones, as Windows does.
                    var args = new object[] { Message.Create(g.Form.Handle, 0x84, IntPtr.Zero, (IntPtr)((p.Y << 16) | p.X)) };
                    Gadget.Call(g.Form, "WndProc", args);
                    return ((Message)args[0]).Result.ToInt32();
                };
                g.Form.Height = 200;
                Size client = g.Form.ClientSize;
                // These are Win32 hit-test codes: 10 is HTLEFT near the left edge, 17 is
                // HTBOTTOMRIGHT at the corner, and 12 is HTTOP at the top.
                Assert.Equal(10, hit(2, client.Height / 2));
                Assert.Equal(17, hit(client.Width - 2, client.Height - 2));
                Assert.Equal(12, hit(client.Width / 2, 2));

                g.Call("表示位置を初期化ToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Equal(new Point(20, 20), g.Form.Location);
                // The reset both moves the form to (20,20) and saves the new place.
                Assert.Equal(20, SaveDataManager.Load().Windows["MainForm.Top"]);

                g.Call("notifyIcon_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                g.Call("終了ToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.True(g.Form.IsDisposed);

                // The end of the run: this form's ApplicationExit handler takes the icon out of the tray.
                var exit = (EventHandler)typeof(Application).GetField("ApplicationExit", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                exit.GetInvocationList().Single(h => h.Target == g.Form).DynamicInvoke(null, EventArgs.Empty);
                Assert.False(Gadget.Get<bool>(Gadget.Get<NotifyIcon>(g.Form, "notifyIcon"), "systray_active"));
            }
        }
    }
}
