/*
 * Unit tests that pin down the gadget's display rules, row rendering, image inversion,
 * monitor-client error handling, settings dialog results and BLE device tracking. The Gadget
 * helper starts the main form, calls its members by name and reads controls and fields by their
 * names. Pump runs the message loop until a condition holds, so asynchronous updates can land
 * before the asserts read state. MonitorApi serves the JSON replies the client reads, and
 * DevicesFile writes the device list that the BLE tests watch.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace BatteryGadget.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void UpdateStatusView_FiltersRowsTrimsTrayTextAndFitsTheWindow()
        {
            using (var g = new Gadget().Start())
            {
                Action<BluetoothBatteryInfo[]> show = info => g.Call("UpdateStatusView", info, "no device");
                // Device B is disconnected, C is at 0% and the name A appears twice, so each
                // visibility setting has exactly one row to hide.
                var devices = new[] { Gadget.Device("A", 50), Gadget.Device("B", 40, connected: false), Gadget.Device("C", 0), Gadget.Device("A", 30) };

                // With default settings the disconnected and zero rows are dropped but both A rows
                // stay, which shows duplicates are kept unless VISIBLE_UNIQUE is set.
                show(devices);
                Assert.Equal(new[] { "A 50%", "A 30%" }, g.RowTexts);

                g.Settings.VISIBLE_NOCONNECT = g.Settings.VISIBLE_ZERO = g.Settings.VISIBLE_UNIQUE = true;
                show(devices);
                // With VISIBLE_UNIQUE on, only the first A (50%) survives and the later A at 30%
                // is removed.
                Assert.Equal(new[] { "A 50%", "B 40%", "C 0%" }, g.RowTexts);
                int rowHeight = g.Rows[0].Height;
                // Window height is a 6-pixel top margin, then one row plus 6 pixels of spacing per
                // row, then 2 more. For three rows 30 pixels high that is 6 + 36 × 3 + 2 = 116.
                Assert.Equal(6 + (rowHeight + 6) * 3 + 2, g.Form.Height);

                g.Settings.ADJUST_UP = true;
                int bottom = g.Form.Bottom;
                show(devices.Take(1).ToArray());
                Assert.Equal(6 + (rowHeight + 6) + 2, g.Form.Height);
                // ADJUST_UP keeps the bottom edge fixed as the window shrinks to one row, so the
                // resize moves the top edge down instead.
                Assert.Equal(bottom, g.Form.Bottom);

                // Lines of 28 characters: the fifth would pass 127, so it and later ones are dropped.
                var many = Enumerable.Range(0, 10).Select(i => Gadget.Device("Device-" + i + new string('x', 12), 50)).ToArray();
                show(many);
                // The tray text limit does not limit the rows; all ten still appear in the window.
                Assert.Equal(10, g.Rows.Length);
                // Split yields one piece more than there are newline characters, so this counts
                // the line breaks left in the tray text.
                Assert.Equal(4, g.TrayText.Split('\n').Length - 1);

                // All but the first filtered out: no row of the longer list stays.
                g.Settings.VISIBLE_NOCONNECT = false;
                foreach (var device in many.Skip(1)) device.connected = false;
                show(many);
                // Rebuilding from the shorter result must remove the nine old rows, not just add
                // or hide.
                Assert.Single(g.Rows);

                // An empty list clears every row and shows the given fallback message in both the
                // window and the tray.
                show(new BluetoothBatteryInfo[0]);
                Assert.Empty(g.Rows);
                Assert.Equal("no device", g.Message);
                Assert.Equal("no device", g.TrayText);
            }
        }

        [Fact]
        public void SetStatus_ShowsLevelBarIconAndColours()
        {
            var row = new BatteryStatus();
            Func<string, Control> part = name => Gadget.Get<Control>(row, name);
            var icon = new Bitmap(16, 16);
            // MAX_WIDTH is read from the control itself so the expected bar width follows whatever
            // full width it uses.
            int full = Gadget.Get<int>(row, "MAX_WIDTH");

            row.SetStatus("Mouse", 50, icon, new SettingData());
            Assert.Equal("50%", part("label_vol").Text);
            // Bar width is 1 plus a share of the remaining width, with integer division. With a
            // full width of 101 at 50%, that gives 1 + 100 × 50 / 100 = 51.
            Assert.Equal(1 + (full - 1) * 50 / 100, part("pictureBox_bar").Width);
            Assert.Same(icon, ((PictureBox)part("pictureBox_icon")).Image);
            Assert.Equal(SystemColors.ControlLight, row.BackColor);

            // A level of -1 marks an unknown level. It is shown as ∞ with a full bar, and a null
            // icon is replaced by some image.
            row.SetStatus("Mouse", -1, null, new SettingData { DARK_MODE = true });
            Assert.Equal("∞", part("label_vol").Text);
            Assert.Equal(full, part("pictureBox_bar").Width);
            Assert.NotNull(((PictureBox)part("pictureBox_icon")).Image);
            Assert.Equal(SystemColors.ControlDark, row.BackColor);
            Assert.Equal(SystemColors.ControlLightLight, part("label_name").ForeColor);
        }

        [Fact]
        public void ChangeToNegativeImage_InvertsAroundALighterBaseAndKeepsAlpha()
        {
            var image = new Bitmap(2, 1, PixelFormat.Format32bppArgb);
            image.SetPixel(0, 0, Color.FromArgb(128, 0, 0, 0));
            image.SetPixel(1, 0, Color.FromArgb(255, 200, 200, 200));

            // The bitmap is changed in place and returned, not copied.
            Bitmap result = MainForm.ChangeToNegativeImage(image);
            Assert.Same(image, result);
            Assert.Equal(Color.FromArgb(128, 255, 255, 255), result.GetPixel(0, 0));
            // 200 becomes 160 rather than 255 - 200 = 55, so the inversion does not simply
            // subtract from 255. The alpha of both pixels is unchanged.
            Assert.Equal(Color.FromArgb(255, 160, 160, 160), result.GetPixel(1, 0));
        }

        [Fact]
        public void MonitorClient_GivesAnEmptyListForAFailedReplyOrBadJson()
        {
            var client = new BluetoothBatteryMonitorClient();
            using (var api = new MonitorApi("{\"devices\":[{\"name\":\"Mouse\",\"connected\":true,\"level\":80}]}"))
            {
                Assert.Equal("Mouse", client.GetBluetoothBatteryInfoArray().Result.Single().name);
                api.Status = 500;
                // A 500 status gives an empty array rather than a faulted task, so .Result does
                // not throw.
                Assert.Empty(client.GetBluetoothBatteryInfoArray().Result);
                api.Status = 200;
                api.Body = "{\"version\":\"1.0\"}";
                Assert.Empty(client.GetBluetoothBatteryInfoArray().Result);
                api.Body = "{\"devices\":[{";
                // Truncated JSON and a reply without a devices list are both handled the same way
                // as a failed reply.
                Assert.Empty(client.GetBluetoothBatteryInfoArray().Result);
            }
        }

        [Fact]
        public void SettingForm_OkHandsBackTheBoxesCancelWhatItWasGiven()
        {
            Gadget.Reset();
            using (var owner = new Form())
            {
                owner.Show();
                var given = new SettingData { STAND_ALONE_MODE = true, DARK_MODE = false };

                var ok = new SettingForm(given) { Owner = owner };
                ok.Show();
                // The BLE box shows the opposite of STAND_ALONE_MODE, so checking it turns
                // stand-alone mode off.
                Assert.False(Gadget.Get<CheckBox>(ok, "checkBox_ble").Checked);
                Gadget.Get<CheckBox>(ok, "checkBox_ble").Checked = true;
                Gadget.Get<CheckBox>(ok, "checkBox_darkmode").Checked = true;
                Gadget.Get<Button>(ok, "button_ok").PerformClick();
                Assert.False(ok.GetSettingResult().STAND_ALONE_MODE);
                Assert.True(ok.GetSettingResult().DARK_MODE);
                // OK builds a new result object; the settings passed in are left unchanged.
                Assert.False(given.DARK_MODE);

                var cancel = new SettingForm(given) { Owner = owner };
                cancel.Show();
                Gadget.Get<CheckBox>(cancel, "checkBox_darkmode").Checked = true;
                Gadget.Get<Button>(cancel, "button_cancel").PerformClick();
                // Cancel hands back the very instance it was given, ignoring the boxes changed in
                // the meantime.
                Assert.Same(given, cancel.GetSettingResult());
            }
        }

        [Fact]
        public void BleDeviceManager_ListsNamedDevicesDropsRemovedOnesAndRestartsAStoppedWatcher()
        {
            // The device with an empty name is written but must not be listed.
            string file = Gadget.DevicesFile("{\"devices\":[{\"name\":\"\",\"connected\":true,\"level\":10},{\"name\":\"Mouse\",\"connected\":true,\"level\":20}]}");
            using (var g = new Gadget(devices: file).Start())
            {
                Func<BleDeviceManager> manager = () => Gadget.Get<BleDeviceManager>(g.Form, "bleDeviceManager");
                Func<string[]> names = () => manager().GetBluetoothLEDeviceDisplays().Select(d => d.Name).ToArray();
                // Waiting for the first rows makes sure the manager has read the file before its
                // list is checked.
                Gadget.Pump(() => g.Rows.Length > 0);
                Assert.Equal(new[] { "Mouse" }, names());

                Gadget.DevicesFile("{\"devices\":[{\"name\":\"Pen\",\"connected\":true,\"level\":10}]}", file);
                Gadget.Pump(() => names().SequenceEqual(new[] { "Pen" }));

                // The radio goes off: the watcher stops by itself and a new one is started.
                BleDeviceManager first = manager();
                System.IO.File.Delete(file);
                // The form's manager field is expected to point to a new instance once the old
                // watcher stops.
                Gadget.Pump(() => manager() != first);
            }
        }

        [Fact]
        public void GetBatteryVolume_IsMinusOneForADisconnectedDeviceOrOneWithoutBatteryService()
        {
            // One device is disconnected and the other has no level field; each case must give -1.
            string file = Gadget.DevicesFile("{\"devices\":[{\"name\":\"Off\",\"connected\":false,\"level\":50},{\"name\":\"NoBattery\",\"connected\":true}]}");
            using (var g = new Gadget(devices: file).Start())
            {
                BleDeviceManager manager = Gadget.Get<BleDeviceManager>(g.Form, "bleDeviceManager");
                Gadget.Pump(() => manager.GetBluetoothLEDeviceDisplays().Length == 2);
                foreach (BluetoothLEDeviceDisplay device in manager.GetBluetoothLEDeviceDisplays())
                {
                    Task<int> level = device.GetBatteryVolume();
                    // Pumping until the task finishes keeps the next line's Result from blocking
                    // the thread that runs the message loop.
                    Gadget.Pump(() => level.IsCompleted);
                    Assert.Equal(-1, level.Result);
                }
            }
        }
    }
}
