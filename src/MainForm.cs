/*
 * Shows the battery levels of Bluetooth devices as rows in a small window and as the tray icon's
 * tooltip text. In linked mode timer_main polls BluetoothBatteryMonitorClient. In stand-alone mode
 * a BleDeviceManager watcher enumerates devices, timer_ble reads each battery level into bleInfo,
 * and then it calls timer_main_Tick. timer_main_Tick merges both sources and hands the list to
 * UpdateStatusView, which fills up to fifteen pre-created BatteryStatus rows, resizes the window
 * and sets the tray text. Settings live in settingData; they are loaded in MainForm_Load and saved
 * after a drag, the settings dialog, closing and session end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BatteryGadget
{
    public class MainForm : Form
    {
        /// <summary>
        /// UpdateStatusView only looks at this many entries of the merged list. Later devices are
        /// never shown, even when earlier entries are filtered out.
        /// </summary>
        const int MAX_DEVICE_NUM = 15;
        /// <summary>
        /// Poll period for timer_main while at least one row is visible. With no rows visible,
        /// UpdateStatusView drops it to 5 seconds.
        /// </summary>
        const int UPDATE_INTERVAL_SEC = 10;
        /// <summary>
        /// Period for rereading BLE battery levels while rows are visible. With no rows visible it
        /// becomes 30 seconds.
        /// </summary>
        const int UPDATE_INTERVAL_SEC_BLE = 120;

        /// <summary>
        /// Pixel gap above, between and beside the rows. The auto-size height formula in
        /// UpdateStatusView uses it too.
        /// </summary>
        const int MARGIN = 6;
        /// <summary>
        /// Width of the resize band at the left, top and bottom edges in WndProc. The right edge
        /// and its corners use three times this, 24 pixels.
        /// </summary>
        const int HIT_MARGIN = 8;

        /// <summary>
        /// Source of device info in linked mode, queried on each timer_main tick.
        /// </summary>
        BluetoothBatteryMonitorClient client = new BluetoothBatteryMonitorClient();

        private BleDeviceManager bleDeviceManager;
        /// <summary>
        /// Latest readings from the BLE watcher. It stays null until the first timer_ble_Tick
        /// finishes, and while it is null timer_main_Tick does nothing in stand-alone mode.
        /// </summary>
        private BluetoothBatteryInfo[] bleInfo;

        /// <summary>
        /// Rows are created in MainForm_Load. Until then every entry is null, which SizeUpdate's
        /// loop checks for.
        /// </summary>
        BatteryStatus[] status = new BatteryStatus[MAX_DEVICE_NUM];
        Norletix.Tools.Data.SaveData saveData;

        /// <summary>
        /// Last list shown. The settings dialog redraws it with new flags without polling again.
        /// </summary>
        BluetoothBatteryInfo[] oldInfo;

        /// <summary>
        /// Cursor position at mouse-down, in the coordinates of the control that raised the event.
        /// MouseMove shifts the window by the offset from this point.
        /// </summary>
        Point mousePoint;
        /// <summary>
        /// Set during a drag so that MouseUp saves the position only when the window actually
        /// moved.
        /// </summary>
        bool mouseMoved = false;

        /// <summary>
        /// Cache of icon bitmaps keyed by icon path plus the dark-mode flag, so the inverted and
        /// normal versions of an icon are stored separately.
        /// </summary>
        Dictionary<string, Bitmap> iconDictionary = new Dictionary<string, Bitmap>();

        SettingData settingData = new SettingData();

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label_message;
        private System.Windows.Forms.Timer timer_main;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem 終了ToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ToolStripMenuItem 表示位置を初期化ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 設定ToolStripMenuItem;
        private System.Windows.Forms.Timer timer_ble;

        #region DllImports
        [DllImport("dwmapi.dll")]
        static extern int DwmExtendFrameIntoClientArea(
            IntPtr hwnd,
            ref MARGINS margins
        );

        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(
                IntPtr hwnd,
                DWMWINDOWATTRIBUTE attr,
                ref int attrValue,
                int attrSize);

        [DllImport("dwmapi.dll")]
        static extern int DwmIsCompositionEnabled(out bool enabled);

        private const int WM_NCPAINT = 0x0085;

        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_SETCURSOR = 0x0020;
        private const int WM_NCHITTEST = 0x0084;
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int WM_MOUSEFIRST = 0x0200;

        private const int SC_MINIMIZE = 0xF020;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_CLOSE = 0xF060;
        private const int SC_RESTORE = 0xF120;

        /// <summary>
        /// Hit-test results returned by WndProc for WM_NCHITTEST. The edge and corner codes let the
        /// system size the window by dragging inside the client area.
        /// </summary>
        private const int HTCAPTION = 0x2;
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;
        private const int HTBORDER = 18;

        private struct MARGINS
        {
            public int leftWidth;
            public int rightWidth;
            public int topHeight;
            public int bottomHeight;
        }

        private enum DWMWINDOWATTRIBUTE : uint
        {
            NCRenderingEnabled = 1,
            NCRenderingPolicy,
            TransitionsForceDisabled,
            AllowNCPaint,
            CaptionButtonBounds,
            NonClientRtlLayout,
            ForceIconicRepresentation,
            Flip3DPolicy,
            ExtendedFrameBounds,
            HasIconicBitmap,
            DisallowPeek,
            ExcludedFromPeek,
            Cloak,
            Cloaked,
            FreezeRepresentation,
        }

        private const int ODS_SELECTED = 0x0001;
        private const int ODS_DISABLED = 0x0004;
        private const int ODS_FOCUS = 0x0010;
        private const int ODS_DEFAULT = 0x0020;
        #endregion

        public MainForm()
        {
            InitializeComponent();
            // Disposing the tray icon on application exit releases it together with the
            // application.
            Application.ApplicationExit += new System.EventHandler((object sender, EventArgs e) =>
            {
                if (notifyIcon != null)
                {
                    notifyIcon.Dispose();
                }
            });
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Settings must load first, because the mode branch and TopMost below depend on them.
            SettingLoad();

            int top = MARGIN;
            // Rows stack downward: the first sits at MARGIN and each next one is one row height
            // plus MARGIN lower. All start hidden until UpdateStatusView fills them.
            for (int i = 0; i < MAX_DEVICE_NUM; i++)
            {
                status[i] = new BatteryStatus();
                status[i].Visible = false;
                status[i].Top = top;
                Controls.Add(status[i]);
                top += status[i].Height + MARGIN;
                // Rows cover most of the client area, so they forward their mouse events to the
                // drag handlers and the window stays draggable anywhere.
                status[i].MouseDown += MainForm_MouseDown;
                status[i].MouseMove += MainForm_MouseMove;
                status[i].MouseUp += MainForm_MouseUp;

            }

            // Row widths can only be set now that the rows exist.
            SizeUpdate();

            label_message.MouseDown += MainForm_MouseDown;
            label_message.MouseMove += MainForm_MouseMove;
            label_message.MouseUp += MainForm_MouseUp;

            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);

            // Stand-alone mode waits for BLE enumeration, and timer_main is then driven from
            // timer_ble_Tick instead of running on its own. Linked mode polls at once, then every
            // interval, and checks the registry key the external monitor uses.
            if (settingData.STAND_ALONE_MODE)
            {
                InitBleDeviceManager();
            }
            else
            {
                timer_main_Tick(null, null);
                timer_main.Start();
                RegCheck();
            }

            TopMost = settingData.TOP_MOST;
        }

        /// <summary>
        /// Returns true when the port value already exists. Otherwise it writes the value and asks
        /// the user to start or restart the external monitor, depending on whether its UI process
        /// is running, and returns false.
        /// </summary>
        private bool RegCheck()
        {
            if(!Regedit.ExistReg())
            {
                Regedit.SetReg();
                if (System.Diagnostics.Process.GetProcessesByName("BattMonUI").Length == 0)
                {
                    MessageBox.Show("Bluetooth Battery Monitorを起動してください。", "初期設定完了", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    MessageBox.Show("Bluetooth Battery Monitorを再起動してください。", "初期設定完了", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }

                return false;
            }
            return true;
        }

        private void SettingSave()
        {
            // Does nothing until SettingLoad has assigned saveData. It writes the window placement
            // and every flag, then persists the whole store.
            if (saveData != null)
            {
                saveData.SetWindowPosition("MainForm", this);
                saveData.SetWindowSize("MainForm", this);
                saveData.SetBoolean("VISIBLE_NOCONNECT", settingData.VISIBLE_NOCONNECT);
                saveData.SetBoolean("VISIBLE_ZERO", settingData.VISIBLE_ZERO);
                
                saveData.SetBoolean("VISIBLE_UNIQUE", settingData.VISIBLE_UNIQUE);
                saveData.SetBoolean("TOP_MOST", settingData.TOP_MOST);

                saveData.SetBoolean("AUTO_SIZE", settingData.AUTO_SIZE);
                saveData.SetBoolean("ADJUST_UP", settingData.ADJUST_UP);
                
                saveData.SetBoolean("VISIBLE_COLOR_METER", settingData.VISIBLE_COLOR_METER);
                saveData.SetBoolean("STAND_ALONE_MODE", settingData.STAND_ALONE_MODE);
                saveData.SetBoolean("DARK_MODE", settingData.DARK_MODE);
                saveData.SetBoolean("WINDOW_DWM", settingData.WINDOW_DWM);

                Norletix.Tools.Data.SaveDataManager.Save(saveData);
            }
        }

        /// <summary>
        /// Three flags default to true when their key is missing: AUTO_SIZE, VISIBLE_COLOR_METER
        /// and STAND_ALONE_MODE. A first run therefore starts in stand-alone mode with auto sizing.
        /// </summary>
        private void SettingLoad()
        {
            saveData = Norletix.Tools.Data.SaveDataManager.Load();

            saveData.RestoreWindowPosition("MainForm", this);
            saveData.RestoreWindowSize("MainForm", this);

            settingData.VISIBLE_NOCONNECT = saveData.GetBoolean("VISIBLE_NOCONNECT");
            settingData.VISIBLE_ZERO = saveData.GetBoolean("VISIBLE_ZERO");
            settingData.AUTO_SIZE = saveData.GetBoolean("AUTO_SIZE", true);
            settingData.ADJUST_UP = saveData.GetBoolean("ADJUST_UP");
            settingData.VISIBLE_COLOR_METER = saveData.GetBoolean("VISIBLE_COLOR_METER", true);
            settingData.STAND_ALONE_MODE = saveData.GetBoolean("STAND_ALONE_MODE", true);
            settingData.DARK_MODE = saveData.GetBoolean("DARK_MODE");
            settingData.WINDOW_DWM = saveData.GetBoolean("WINDOW_DWM");

            settingData.VISIBLE_UNIQUE = saveData.GetBoolean("VISIBLE_UNIQUE");
            settingData.TOP_MOST = saveData.GetBoolean("TOP_MOST");
        }

        private void 設定ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SettingForm settingForm = new SettingForm(settingData);
            settingForm.StartPosition = FormStartPosition.CenterParent;
            AddOwnedForm(settingForm);

            if (settingForm.ShowDialog().Equals(DialogResult.OK))
            {
                SettingData result = settingForm.GetSettingResult();

                // TopMost takes effect immediately, whatever else changed.
                TopMost = result.TOP_MOST;

                // Switching mode swaps the data source. Entering stand-alone starts the BLE
                // watcher and stops polling; leaving it stops the watcher and restarts polling.
                if (settingData.STAND_ALONE_MODE != result.STAND_ALONE_MODE)
                {
                    if (result.STAND_ALONE_MODE)
                    {
                        InitBleDeviceManager();
                        timer_main.Stop();
                    }
                    else
                    {
                        StopBleDeviceManager();
                        timer_main.Start();
                        // RegCheck shows its own message when it has to create the key. This
                        // branch only warns when the key already existed but the monitor process
                        // is not running.
                        if (RegCheck())
                        {
                            if (System.Diagnostics.Process.GetProcessesByName("BattMonUI").Length == 0)
                            {
                                MessageBox.Show("Bluetooth Battery Monitorを起動してください。", "注意", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            }
                        }
                    }
                    
                    // Both lists are emptied so that no device from the old mode remains. An empty
                    // list makes UpdateStatusView hide every row and show the checking message.
                    oldInfo = new BluetoothBatteryInfo[0];
                    bleInfo = new BluetoothBatteryInfo[0];
                    SizeUpdate();
                    // settingData is replaced before redrawing so that UpdateStatusView applies
                    // the new display flags.
                    settingData = result;
                    if (oldInfo != null)
                    {
                        UpdateStatusView(oldInfo, "Bluetooth Battery Gadget\r\nDevice Checking...");
                    }
                }
                else
                {
                    // Same mode: the last list is only redrawn with the new flags, without a new
                    // poll.
                    settingData = result;
                    if (oldInfo != null)
                    {
                        UpdateStatusView(oldInfo);
                    }
                }
            }
            // Settings are saved even when the dialog was cancelled.
            SettingSave();
            settingForm.Dispose();
        }

        #region 終了処理

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            SettingSave();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // Saves only when the session ends by logoff or shutdown; other reasons are ignored.
            if (e.Reason == Microsoft.Win32.SessionEndReasons.Logoff || e.Reason == Microsoft.Win32.SessionEndReasons.SystemShutdown)
            {
            	SettingSave();
            }
        }

        private void 終了ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        private async void timer_main_Tick(object sender, EventArgs e)
        {
            // In stand-alone mode nothing is shown until timer_ble_Tick has stored its first
            // bleInfo.
            if (settingData.STAND_ALONE_MODE && bleInfo == null)
            {
                return;
            }

            BluetoothBatteryInfo[] info = new BluetoothBatteryInfo[0];
            if (!settingData.STAND_ALONE_MODE)
            {
                info = await client.GetBluetoothBatteryInfoArray();
            }

            if (info!=null && bleInfo != null)
            {
                // Client devices come first and BLE devices follow. After a mode switch bleInfo is
                // an empty array, so it adds nothing.
                info = info.Concat(bleInfo).ToArray();
            }

            UpdateStatusView(info);

            GC.Collect();
        }

        /// <summary>
        /// Walks the merged list by num and fills rows by i. An entry takes the next free row when
        /// it passes the connected and zero-level filters and, with VISIBLE_UNIQUE on, its name has
        /// not been seen yet. Example with VISIBLE_NOCONNECT off and VISIBLE_UNIQUE on: A
        /// (connected, 50%), B (disconnected), A (connected, 40%) fill a single row showing the
        /// first A.
        /// </summary>
        private void UpdateStatusView(BluetoothBatteryInfo[] info, string message= "no device")
        {
            string newText = "";
            List<string> chkUnique = new List<string>();

            int i = 0;
            int VisibleCount = 0;
            for (int num = 0; num < MAX_DEVICE_NUM; num++)
            {
                if (num < info.Length)
                {
                    if ((settingData.VISIBLE_NOCONNECT || info[num].connected)
                        && (settingData.VISIBLE_ZERO || info[num].level != 0))
                    {
                        if (settingData.VISIBLE_UNIQUE && chkUnique.Contains(info[num].name))
                        {
                            continue;
                        }

                        // Names are recorded even with VISIBLE_UNIQUE off; the list is only
                        // consulted when that flag is on.
                        chkUnique.Add(info[num].name);

                        // i never exceeds num, so it stays inside the row array.
                        BatteryStatus s = status[i++];
                        VisibleCount = i;
                        Bitmap icon = LoadIcon(info[num].icon, settingData.DARK_MODE);
                        s.SetStatus(info[num].name, info[num].level, icon, settingData);

                        string text = newText;
                        // Adds one tooltip line per shown device, for example "50% : Mouse".
                        newText += string.Format("{0}% : {1}\r\n", info[num].level, info[num].name);

                        // 通知エリアのテキストは127文字まで
                        // はみ出る場合はエラーになるため、システムバルーンによる注意喚起は諦める
                        if (newText.Length > 127)
                        {
                            // Only the line that would overflow is dropped. Earlier devices stay,
                            // and later, shorter lines may still fit.
                            newText = text;
                        }

                        s.Visible = true;
                    }
                }
                else
                {
                    // Entries beyond the end of the list hide their row.
                    status[i++].Visible = false;
                }
            }
            // Filtered entries leave rows of an earlier, longer list past the loop's reach.
            while (i < MAX_DEVICE_NUM) status[i++].Visible = false;

            if (settingData.AUTO_SIZE)
            {
                // The bottom edge is captured before resizing, so that ADJUST_UP can keep it fixed
                // and let the window grow upward.
                int oldBottom = Top + Height;
                // Example with 40-pixel rows and three visible rows: 6 + (40 + 6) * 3 + 2 = 146.
                int h = MARGIN + (status[0].Height + MARGIN) * VisibleCount + 2;
                if (Height != h)
                {
                    Height = h;
                    SizeUpdate();
                }
                if (settingData.ADJUST_UP)
                {
                    Top = oldBottom - Height;
                }
            }

            // Colors are reapplied on every pass, so a dark-mode change from settings takes effect
            // on the next redraw.
            if (settingData.DARK_MODE)
            {
                BackColor = SystemColors.ControlDarkDark;
                label_message.ForeColor = SystemColors.ControlLightLight;
            }
            else
            {
                BackColor = SystemColors.Control;
                label_message.ForeColor = Color.FromArgb(48, 48, 48);
            }

            // The tray text falls back to the message when no line was added.
            if (newText.Length == 0) newText = message;

            SetNotifyIconText(notifyIcon, newText);

            // With nothing shown, both timers poll faster (5 s and 30 s). Once a row appears they
            // return to 10 s and 120 s.
            if (VisibleCount == 0)
            {
                timer_main.Interval = 5000;
                timer_ble.Interval = 30000;
                label_message.Text = message;
                label_message.Visible = true;
                SizeUpdate();
            }
            else
            {
                timer_main.Interval = UPDATE_INTERVAL_SEC * 1000;
                timer_ble.Interval = UPDATE_INTERVAL_SEC_BLE * 1000;
                label_message.Visible = false;
            }

            oldInfo = info;
            Refresh();
        }

        /// <summary>
        /// Writes the tray text into NotifyIcon's private text field through reflection instead of
        /// the Text property. It throws at 128 characters or more; UpdateStatusView keeps its own
        /// text at 127 or less.
        /// </summary>
        public static void SetNotifyIconText(NotifyIcon ni, string text)
        {
            if (text.Length >= 128)
                throw new ArgumentOutOfRangeException("Text limited to 127 characters");
            Type t = typeof(NotifyIcon);
            System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance;
            t.GetField("text", hidden).SetValue(ni, text);
            // Redraws the icon only when it is already in the tray; otherwise the text is applied
            // when it is added. Mono's NotifyIcon has no added field and refreshes its tray
            // window through UpdateSystray.
            System.Reflection.FieldInfo added = t.GetField("added", hidden);
            if (added == null)
                t.GetMethod("UpdateSystray", hidden).Invoke(ni, null);
            else if ((bool)added.GetValue(ni))
                t.GetMethod("UpdateIcon", hidden).Invoke(ni, new object[] { true });
        }

        /// <summary>
        /// iconPath has the form "file,index"; for example, "x.dll,3" in dark mode is cached under
        /// "x.dll,3True". Any failure is swallowed and returns null without caching anything, for
        /// example a missing comma, a non-numeric index or a load error. The load is then retried
        /// on the next pass.
        /// </summary>
        private Bitmap LoadIcon(string iconPath, bool nega = false)
        {
            Bitmap icon = null;
            if (iconPath != null)
            {
                try
                {
                    if (!iconDictionary.ContainsKey(iconPath + nega))
                    {
                        string[] path = iconPath.Split(',');
                        Icon sharedIcon = IconLoader.GetIconFromEXEDLL(path[0], int.Parse(path[1]), true);

                        if (nega)
                        {
                            // Dark mode stores the color-inverted bitmap in place of the plain
                            // one.
                            iconDictionary[iconPath + nega] = ChangeToNegativeImage(sharedIcon.ToBitmap());
                        }
                        else
                        {
                            iconDictionary[iconPath + nega] = sharedIcon.ToBitmap();
                        }
                    }

                    icon = iconDictionary[iconPath + nega];
                }
                catch (Exception)
                {
                }
            }
            return icon;
        }

        /// <summary>
        /// Modifies img in place and returns the same object. For a format other than 24 or 32 bits
        /// per pixel, or a bottom-up bitmap, the exception is swallowed and img comes back
        /// unchanged.
        /// </summary>
        public static Bitmap ChangeToNegativeImage(Bitmap img)
        {
            try
            {
                //イメージのピクセル形式を取得する
                PixelFormat pxFormat = img.PixelFormat;
                //ピクセルあたりのバイト数を取得する
                int bytePerPx = Image.GetPixelFormatSize(pxFormat) / 8;
                if (bytePerPx < 3 || 4 < bytePerPx)
                {
                    //24ビットRGBでも32ビットARGBでもなかったら、例外を発生させる
                    throw new ArgumentException(
                        "1ピクセルあたり24または32ビットの形式のイメージのみ有効です。",
                        "img");
                }

                //1から作るのではなく、渡された画像を加工する
                Bitmap dest = img;

                //画像全体を取得する
                Rectangle r = new Rectangle(0, 0, dest.Width, dest.Height);

                //イメージをメモリにロックし、ビットマップデータを読み書きする
                BitmapData data = dest.LockBits(r, ImageLockMode.ReadWrite, pxFormat);
                if (data.Stride < 0)
                {
                    //ボトムアップ形式だったら、例外を発生させる
                    img.UnlockBits(data);
                    throw new ArgumentException(
                        "ボトムアップ形式のイメージには対応していません。",
                        "img");
                }

                IntPtr beginAddress = data.Scan0;
                // Copies the whole locked buffer, including the padding at each row's end, because
                // Stride can exceed Width times the bytes per pixel.
                byte[] pxArray = new byte[data.Stride * dest.Height];
                Marshal.Copy(beginAddress, pxArray, 0, pxArray.Length);
                // Each of B, G and R becomes min(255, 360 - value): 200 becomes 160, 255 becomes
                // 105, and anything up to 105 becomes 255. The alpha byte of 32-bit images is left
                // alone.
                int invertBase = 360;
                for (int y = 0; y < data.Height; y++)
                {
                    for (int x = 0; x < data.Width; x++)
                    {
                        //1バイト目から順にBGRA
                        int addr = y * data.Stride + x * bytePerPx;
                        pxArray[addr] = (byte)Math.Min(255, invertBase - pxArray[addr]);
                        pxArray[addr + 1] = (byte)Math.Min(255, invertBase - pxArray[addr + 1]);
                        pxArray[addr + 2] = (byte)Math.Min(255, invertBase - pxArray[addr + 2]);
                    }
                }
                Marshal.Copy(pxArray, 0, beginAddress, pxArray.Length);
                dest.UnlockBits(data);
            }
            catch (Exception)
            {
            }

            return img;
        }

        /// <summary>
        /// Keeps the label centered and the rows full width after every resize, including resizes
        /// made by UpdateStatusView and by dragging an edge.
        /// </summary>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            if (status == null) return;
            SizeUpdate();
        }

        private void SizeUpdate()
        {
            // Example: a height of 118 and a label 36 high put the label's top at 41.
            label_message.Top = Height / 2 - label_message.Height / 2;
            label_message.Left = Width / 2 - label_message.Width / 2;

            // Stops at the first null row, because SizeChanged can fire before MainForm_Load has
            // created the rows.
            for (int i = 0; i < MAX_DEVICE_NUM && status[i] != null; i++)
            {
                status[i].Left = MARGIN;
                // A margin on each side, plus 2 for the border, as the height in UpdateStatusView.
                status[i].Width = Width - MARGIN * 2 - 2;
            }
            Refresh();
        }


        private void 表示位置を初期化ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Moves the window near the screen's top-left corner and saves the position at once.
            Top = 20;
            Left = 20;
            SettingSave();
        }

        /// <summary>
        /// Stops timer_ble and any existing watcher first, so that only one manager feeds bleInfo.
        /// Readings resume when the new watcher reports that enumeration is complete.
        /// </summary>
        private void InitBleDeviceManager()
        {
            timer_ble.Stop();
            if (bleDeviceManager != null)
            {
                bleDeviceManager.StopBleDeviceWatcher();
                bleDeviceManager = null;
            }

            bleDeviceManager = new BleDeviceManager(this);
            bleDeviceManager.BleDevicesOnEnumerationComplete = BleDevicesOnEnumerationComplete;
            bleDeviceManager.BleDevicesOnStop = BleDevicesOnStop;
            bleDeviceManager.StartBleDeviceWatcher();
        }

        /// <summary>
        /// Expects a manager to exist. Clearing the field also stops BleDevicesOnStop from
        /// restarting the watcher, and it makes a timer_ble_Tick still in progress discard its
        /// results.
        /// </summary>
        private void StopBleDeviceManager()
        {
            bleDeviceManager.StopBleDeviceWatcher();
            bleDeviceManager = null;
            timer_ble.Enabled = false;
        }

        /// <summary>
        /// Restarts the watcher with a new manager wired to the same callbacks after a 100 ms
        /// pause, but only while a manager is still assigned.
        /// </summary>
        private async void BleDevicesOnStop()
        {
            if (bleDeviceManager != null)
            {
                Console.WriteLine(DateTime.Now.ToString() + " : BleDeviceManager restart.");
                await Task.Delay(100);
                bleDeviceManager = new BleDeviceManager(this);
                bleDeviceManager.BleDevicesOnEnumerationComplete = BleDevicesOnEnumerationComplete;
                bleDeviceManager.BleDevicesOnStop = BleDevicesOnStop;
                bleDeviceManager.StartBleDeviceWatcher();
            }
        }

        /// <summary>
        /// Reads once at once, then every 120 s. UpdateStatusView may later shorten the interval to
        /// 30 s.
        /// </summary>
        private void BleDevicesOnEnumerationComplete(BluetoothLEDeviceDisplay[] display)
        {
            timer_ble_Tick(null, null);

            timer_ble.Interval = UPDATE_INTERVAL_SEC_BLE * 1000;
            timer_ble.Start();
        }

        /// <summary>
        /// Reads each device's level in turn and awaits each read, so one pass lasts as long as all
        /// the reads combined. The timer keeps running during those awaits.
        /// </summary>
        private async void timer_ble_Tick(object sender, EventArgs e)
        {
            BluetoothLEDeviceDisplay[] display = bleDeviceManager.GetBluetoothLEDeviceDisplays();
            BluetoothBatteryInfo[] info = new BluetoothBatteryInfo[display.Length];

            for (int i = 0; i < display.Length; i++)
            {
                info[i] = new BluetoothBatteryInfo();
                info[i].level = await display[i].GetBatteryVolume();
                info[i].name = display[i].Name;
                info[i].connected = display[i].IsConnected;
                info[i].icon = display[i].Icon;
            }
            // A pass still reading when stand-alone mode was turned off (the manager cleared) stores
            // nothing, so its devices do not join the linked mode's list.
            if (bleDeviceManager == null) return;
            bleInfo = info;
            // Shows the new readings at once, because timer_main does not run on its own in
            // stand-alone mode.
            timer_main_Tick(null, null);

        }

        private void notifyIcon_MouseDown(object sender, MouseEventArgs e)
        {
            // A left click brings the window forward; the right button opens the context menu
            // shared with the window.
            if (e.Button == MouseButtons.Left)
            {
                Activate();
            }
        }

        public void MainForm_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a drag.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                mousePoint = new Point(e.X, e.Y);
                mouseMoved = false;
            }
        }

        public void MainForm_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {

                // Example: a press at (10,10) and a move to (15,12) shift the window 5 right and 2
                // down. The control moves with the cursor, so each later move is again measured
                // from (10,10).
                Left += e.X - mousePoint.X;
                Top += e.Y - mousePoint.Y;
                mouseMoved = true;
            }
        }

        public void MainForm_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a real drag saves, so plain clicks write nothing.
            if (mouseMoved)
            {
                SettingSave();
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Only points at most 1 pixel outside the client rectangle get a resize code. Other
            // points, and the inner area, go to the base handler.
            if (m.Msg == WM_NCHITTEST)
            {
                // The screen coordinates are packed as low and high 16-bit words; both are read
                // signed, so a monitor left of or above the primary one gives negative values.
                Point p = PointToClient(new Point((short)(m.LParam.ToInt32() & 0xFFFF), m.LParam.ToInt32() >> 16));

                if ((p.X <= ClientRectangle.Right + 1) &&
                (p.X >= ClientRectangle.Left - 1) &&
                (p.Y >= ClientRectangle.Top - 1) &&
                (p.Y <= ClientRectangle.Bottom + 1))
                {
                    // The left band is 8 pixels wide, and its top and bottom 8 pixels count as
                    // corners.
                    if (p.X < ClientRectangle.Left + HIT_MARGIN)
                    {
                        if (p.Y < ClientRectangle.Top + HIT_MARGIN)
                        {
                            m.Result = (IntPtr)HTTOPLEFT;
                            return;
                        }
                        else if (p.Y > ClientRectangle.Bottom - HIT_MARGIN)
                        {
                            m.Result = (IntPtr)HTBOTTOMLEFT;
                            return;
                        }
                        else
                        {
                            m.Result = (IntPtr)HTLEFT;
                            return;
                        }
                    }
                    else if (p.X > ClientRectangle.Right - HIT_MARGIN * 3)
                    {
                        if (p.Y < ClientRectangle.Top + HIT_MARGIN * 3)
                        {
                            m.Result = (IntPtr)HTTOPRIGHT;
                            return;
                        }
                        else if (p.Y > ClientRectangle.Bottom - HIT_MARGIN * 3)
                        {
                            m.Result = (IntPtr)HTBOTTOMRIGHT;
                            return;
                        }
                        else
                        {
                            m.Result = (IntPtr)HTRIGHT;
                            return;
                        }
                    }
                    else if (p.Y < ClientRectangle.Top + HIT_MARGIN)
                    {
                        m.Result = (IntPtr)HTTOP;
                        return;
                    }
                    else if (p.Y > ClientRectangle.Bottom - HIT_MARGIN)
                    {
                        m.Result = (IntPtr)HTBOTTOM;
                        return;
                    }
                }
            }
            else if (m.Msg == WM_NCPAINT)
            {
                // Acts only when WINDOW_DWM is on, the OS major version is 6 or higher, and
                // desktop composition is enabled. The message is still passed to the base handler
                // afterwards.
                if (settingData.WINDOW_DWM && !DesignMode)
                {
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        bool enabled;
                        DwmIsCompositionEnabled(out enabled);
                        if (enabled)
                        {
                            // Sets the non-client rendering policy attribute to 2 and then extends
                            // the frame by zero margins on every side.
                            int val = 2;

                            // NC rendering
                            DwmSetWindowAttribute(Handle, DWMWINDOWATTRIBUTE.NCRenderingPolicy,
                                ref val, 4);

                            // client rendering
                            var margins = new MARGINS()
                            {
                                leftWidth = 0,
                                rightWidth = 0,
                                topHeight = 0,
                                bottomHeight = 0
                            };
                            DwmExtendFrameIntoClientArea(Handle, ref margins);
                        }
                    }
                }
            }

            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            // The container holds both timers, the context menu and the tray icon created in
            // InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the message label, both timers, the context menu with its three items and the
        /// tray icon. The window and the tray share that one menu, and the form has no control box
        /// and no taskbar button. The timer intervals set here are later replaced by
        /// UpdateStatusView and BleDevicesOnEnumerationComplete.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.label_message = new System.Windows.Forms.Label();
            this.timer_main = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.設定ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.表示位置を初期化ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.終了ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.timer_ble = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_message
            // 
            this.label_message.AutoSize = true;
            this.label_message.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_message.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label_message.Location = new System.Drawing.Point(38, 36);
            this.label_message.Name = "label_message";
            this.label_message.Size = new System.Drawing.Size(158, 36);
            this.label_message.TabIndex = 0;
            this.label_message.Text = "Bluetooth Battery Gadget\r\nDevice Checking...";
            this.label_message.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timer_main
            // 
            this.timer_main.Interval = 10000;
            this.timer_main.Tick += new System.EventHandler(this.timer_main_Tick);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.設定ToolStripMenuItem,
            this.表示位置を初期化ToolStripMenuItem,
            this.終了ToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(135, 70);
            // 
            // 設定ToolStripMenuItem
            // 
            this.設定ToolStripMenuItem.Name = "設定ToolStripMenuItem";
            this.設定ToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.設定ToolStripMenuItem.Text = "設定";
            this.設定ToolStripMenuItem.Click += new System.EventHandler(this.設定ToolStripMenuItem_Click);
            // 
            // 表示位置を初期化ToolStripMenuItem
            // 
            this.表示位置を初期化ToolStripMenuItem.Name = "表示位置を初期化ToolStripMenuItem";
            this.表示位置を初期化ToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.表示位置を初期化ToolStripMenuItem.Text = "位置初期化";
            this.表示位置を初期化ToolStripMenuItem.Click += new System.EventHandler(this.表示位置を初期化ToolStripMenuItem_Click);
            // 
            // 終了ToolStripMenuItem
            // 
            this.終了ToolStripMenuItem.Name = "終了ToolStripMenuItem";
            this.終了ToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.終了ToolStripMenuItem.Text = "終了";
            this.終了ToolStripMenuItem.Click += new System.EventHandler(this.終了ToolStripMenuItem_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "now checking...";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDown);
            // 
            // timer_ble
            // 
            this.timer_ble.Interval = 6000;
            this.timer_ble.Tick += new System.EventHandler(this.timer_ble_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(238, 118);
            this.ContextMenuStrip = this.contextMenuStrip;
            this.ControlBox = false;
            this.Controls.Add(this.label_message);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximumSize = new System.Drawing.Size(1080, 1080);
            this.MinimumSize = new System.Drawing.Size(120, 40);
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseUp);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
