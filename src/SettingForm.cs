/*
 * Shows a modal settings dialog that copies a SettingData into checkboxes on Load and, when OK is
 * clicked, builds a fresh SettingData from those checkboxes for the caller to read through
 * GetSettingResult. The login-startup option is not stored in SettingData; it is read from and
 * written to the registry helper directly. The borderless dialog is moved by dragging with the
 * left mouse button, using the press point recorded in MouseDown. WndProc reapplies
 * desktop-composition window settings each time the non-client area is painted, then lets the base
 * class handle the message.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BatteryGadget
{
    // 設定用のデータ
    public class SettingData
    {
        /// <summary>
        /// These initial values are what any newly created SettingData holds, such as the
        /// placeholder in the form's field, before settings are assigned.
        /// </summary>
        public bool VISIBLE_NOCONNECT = false;    // バッテリー未接続のデバイスを表示する
        public bool VISIBLE_ZERO = false;         // バッテリー残量が0のデバイスを表示する
        public bool VISIBLE_COLOR_METER = true;   // 残量バーをカラーメーターにする
        public bool VISIBLE_UNIQUE = false;       // 重複するデバイスを表示しない
        public bool AUTO_SIZE = true;             // ヘッドのバー個数に合わせて自動的に表示サイズを調整する
        public bool ADJUST_UP = false;            // サイズ自動調整時に上方向に調整する
        public bool DARK_MODE = false;            // ダークモード
        public bool WINDOW_DWM = false;           // ウィンドウの影や丸みをつける (Ver2.6.3~)
        public bool TOP_MOST = false;             // 常に最前面に表示する (Ver2.7.0~)
        /// <summary>
        /// The form shows this inverted: true leaves the Bluetooth Battery Monitor checkbox
        /// unchecked.
        /// </summary>
        public bool STAND_ALONE_MODE = false;     // スタンドアロンプランで使用する (アプリ間通信なし) (Ver1.9.80.18~)
    }

    public partial class SettingForm : Form
    {
        public SettingForm(SettingData settingData)
        {
            InitializeComponent();
            // Keeps the caller's object; Load reads from it, and OK replaces the reference instead
            // of changing that object.
            setting = settingData;
        }

        /// <summary>
        /// 設定を取得する
        /// </summary>
        /// <returns></returns>
        public SettingData GetSettingResult()
        {
            // After OK this is the new object built from the checkboxes; after Cancel it is still
            // the object passed to the constructor.
            return setting;
        }

        private SettingData setting = new SettingData();                // 設定
        private System.Drawing.Point mousePoint;                        // マウス位置

        // フォームが読み込まれたとき
        private void SettingForm_Load(object sender, EventArgs e)
        {
            // 位置が未設定ならオーナーの中央に配置
            if (this.Top == 0 && this.Left == 0)
            {
                // A position of (0,0) is taken as unset, and Owner must be non-null here. With
                // integer math, an owner at Left 100, Width 400 and a 300-wide form give 100 + 200
                // - 150 = 150.
                this.Left = Owner.Left + Owner.Width / 2 - this.Width / 2;
                this.Top = Owner.Top + Owner.Height / 2 - this.Height / 2;
            }

            // 設定をチェックボックスに反映
            checkBox_noconnected.Checked = setting.VISIBLE_NOCONNECT;
            checkBox_zerobattery.Checked = setting.VISIBLE_ZERO;
            checkBox_autosize.Checked = setting.AUTO_SIZE;
            checkBox_adjustup.Checked = setting.ADJUST_UP;
            checkBox_colorbar.Checked = setting.VISIBLE_COLOR_METER;
            checkBox_darkmode.Checked = setting.DARK_MODE;
            checkBox_ble.Checked = !setting.STAND_ALONE_MODE;
            checkBox_dwm.Checked = setting.WINDOW_DWM;
            checkBox_top.Checked = setting.TOP_MOST;
            checkBox_unique.Checked = setting.VISIBLE_UNIQUE;
            // The startup box reflects whether the registry entry exists now, not any saved
            // setting.
            checkBox_startup.Checked = Regedit.ExistStartup();

            // The dialog's own topmost state comes from the saved setting; toggling the checkbox
            // only takes effect through the result.
            TopMost = setting.TOP_MOST;
        }

        // OKボタンが押されたとき
        private void button_ok_Click(object sender, EventArgs e)
        {
            SettingData result = new SettingData();
            result.VISIBLE_NOCONNECT = checkBox_noconnected.Checked;
            result.VISIBLE_ZERO = checkBox_zerobattery.Checked;
            result.AUTO_SIZE = checkBox_autosize.Checked;
            result.ADJUST_UP = checkBox_adjustup.Checked;
            result.VISIBLE_COLOR_METER = checkBox_colorbar.Checked;
            result.DARK_MODE = checkBox_darkmode.Checked;
            // Unchecking the Bluetooth box switches on stand-alone mode, the reverse of the
            // mapping in Load.
            result.STAND_ALONE_MODE = !checkBox_ble.Checked;
            result.WINDOW_DWM = checkBox_dwm.Checked;
            result.TOP_MOST = checkBox_top.Checked;
            result.VISIBLE_UNIQUE = checkBox_unique.Checked;
            setting = result;

            // スタートアップ登録
            if (checkBox_startup.Checked)
            {
                Regedit.SetStartup();
                // Registering ends the handler; the button's DialogResult of OK then closes the
                // dialog.
                return;
            }
            // Deletion is attempted only when an entry exists, so an absent entry is left alone.
            if (Regedit.ExistStartup())
            {
                Regedit.DeleteStartup();
            }
        }

        // フォームが非アクティブになったとき
        private void SettingForm_Deactivate(object sender, EventArgs e)
        {
        }

        #region ドラッグ移動

        // マウスがクリックされたとき
        public void SettingForm_MouseDown(object sender, MouseEventArgs e)
        {
            // 左クリック
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // マウスの座標を記録
                this.mousePoint = new System.Drawing.Point(e.X, e.Y);
            }
        }

        // マウスが動いたとき
        public void SettingForm_MouseMove(object sender, MouseEventArgs e)
        {
            // 左クリック
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // フォームの現在位置にマウスの移動量を足してフォームを移動させる
                this.Left += e.X - this.mousePoint.X;
                // mousePoint is the client position at the press, so adding the offset keeps the
                // cursor over that point: pressing at (10,10) and moving to (15,12) shifts the
                // form 5 right and 2 down.
                this.Top += e.Y - this.mousePoint.Y;
            }
        }

        #endregion

        #region 影をつける

        /// <summary>
        /// WndProc compares incoming message ids against this value to trigger the composition
        /// setup.
        /// </summary>
        private const int WM_NCPAINT = 0x85;
        private const int WM_SYSCOMMAND = 0x112;
        private const int WM_SETCURSOR = 0x20;
        private const int WM_NCHITTEST = 0x0084;
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int WM_MOUSEFIRST = 0x200;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_CLOSE = 0xF060;
        private const int SC_RESTORE = 0xF120;
        private const int HTCAPTION = 0x0002;
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;
        private const int HTBORDER = 18;
        private const int ODS_SELECTED = 0x0001;
        private const int ODS_DISABLED = 0x0004;
        private const int ODS_FOCUS = 0x0010;
        private const int ODS_DEFAULT = 0x0020;

        /// <summary>
        /// Sequential layout makes the four ints marshal in the left, right, top, bottom order the
        /// native call reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS
        {
            public int leftWidth;
            public int rightWidth;
            public int topHeight;
            public int bottomHeight;
        }

        /// <summary>
        /// Members are numbered from 1 upward in sequence, so NCRenderingPolicy is 2; inserting or
        /// reordering entries would change the number sent to the native call.
        /// </summary>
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
            FreezeRepresentation
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attr, ref int attrValue, int attrSize);
        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled(out bool enabled);

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_NCPAINT)
            {
                // Checking for major version 6 or higher keeps dwmapi.dll from being called on
                // earlier Windows versions, and the designer check skips it at design time.
                if (!this.DesignMode && Environment.OSVersion.Version.Major >= 6)
                {
                    bool enabled = false;
                    DwmIsCompositionEnabled(out enabled);
                    if (enabled)
                    {
                        var val = 2;
                        var size = 4;
                        var dwmParam = DWMWINDOWATTRIBUTE.NCRenderingPolicy;
                        // The value is passed as a 4-byte int by reference; the returned status
                        // code is not checked.
                        DwmSetWindowAttribute(this.Handle, dwmParam, ref val, size);

                        MARGINS margins = new MARGINS();
                        margins.leftWidth = 0;
                        margins.rightWidth = 0;
                        margins.topHeight = 0;
                        margins.bottomHeight = 0;
                        // All four margins are zero, so the frame is extended by nothing into the
                        // client area.
                        DwmExtendFrameIntoClientArea(this.Handle, ref margins);
                    }
                }
            }

            // Runs for every message, including WM_NCPAINT after the composition calls, so normal
            // painting still happens.
            base.WndProc(ref m);
        }

        #endregion
    }
}
