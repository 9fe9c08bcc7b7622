/*
 * A fixed-size row control that shows one device's name, battery percentage and icon, plus a small
 * bar and a painted gauge line. SetStatus stores the battery level and settings and restyles the
 * child controls. The Paint handler then draws the gauge from those stored values. WndProc lets
 * mouse hits pass through the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Forms;
using BatteryGadget.Properties;
using Windows.Foundation;
namespace BatteryGadget
{
	public class BatteryStatus : UserControl
	{
		private int MAX_WIDTH = 20;

		private const int HTTRANSPARENT = -1;

		private const int WM_NCHITTEST = 132;

		private IContainer components = null;

		/// <summary>
		/// Stays -1 until SetStatus runs, so an early paint draws the minimum one-pixel gauge.
		/// </summary>
		private int battery = -1;

		private SettingData setting = new SettingData();

		public BatteryStatus()
		{
			InitializeComponent();
			label_vol.Text = "∞";
			// Takes the bar's designer width, 16, as the full-bar width used by SetStatus.
			MAX_WIDTH = pictureBox_bar.Width;
		}

		public void SetStatus(String name, int battery, Bitmap icon, SettingData setting)
		{
			label_name.Text = name;
			this.battery = battery;
			this.setting = setting;

			if(setting.DARK_MODE)
			{
				BackColor = SystemColors.ControlDark;
				label_name.ForeColor = label_vol.ForeColor = SystemColors.ControlLightLight;
				pictureBox_icon.BackColor = pictureBox_dark.BackColor = Color.FromArgb(220, 220, 220);
			}
			else
			{
				BackColor = SystemColors.ControlLight;
				label_name.ForeColor = label_vol.ForeColor = Color.FromArgb(48, 48, 48);
				pictureBox_icon.BackColor = pictureBox_dark.BackColor = SystemColors.ControlDark;
			}

			if (battery >= 0)
			{
				label_vol.Text = battery.ToString() + "%";
				// Scales the bar to the percentage with integer division, clamped to 1–20 pixels;
				// with MAX_WIDTH 16 and battery 50: 1 + 15*50/100 = 8.
				pictureBox_bar.Width = Math.Max(1, Math.Min(1 + (MAX_WIDTH - 1) * battery / 100, 20));
			}
			else
			{
				// Any negative level shows ∞ and a full-width bar.
				label_vol.Text = "∞";
				pictureBox_bar.Width = MAX_WIDTH;
			}

			if (icon == null)
			{ 
				// A null icon falls back to the bundled Bluetooth image.
				pictureBox_icon.Image = Resources.bluetooth32;
			}
			else
			{
				pictureBox_icon.Image = icon;
			}
		}
		
		private void BleDeviceBatteryStatus_Paint(object sender, PaintEventArgs e)
		{
			// バッテリー状態にゲージをつける
			Pen pen = null;
			if (setting.VISIBLE_COLOR_METER)
			{
				pen = new Pen(Color.FromArgb(255, 220, 220, 220), 2);
			}
			else
			{
				pen = new Pen(Color.FromArgb(255, 200, 200, 200), 2);
			}
			// Gray track from x=38 to Width-40, under the colored gauge.
			e.Graphics.DrawLine(pen, 38, 18, this.Width - 40, 18);
			pen.Dispose();

			if(setting.VISIBLE_COLOR_METER)
			{
				LinearGradientBrush brush = new LinearGradientBrush(new Point(38, 0), new Point(this.Width - 38 - 1, 0), Color.Orange, Color.Lime);
				pen = new Pen(brush, 2);
				int pos = 1 + this.Width - 40 - 38;
				// At width 268, span is 191; battery 50 gives 95. A battery of -1 gives -1, which
				// is clamped to 1.
				pos = Math.Max(1, (pos * battery) / 100);
				e.Graphics.DrawLine(pen, 38, 18, 38 + pos, 18);
				pen.Dispose();
				brush.Dispose();
			}
		}

		protected override void WndProc(ref Message m)
		{
			// NCヒットテストを行わない
			if (m.Msg == WM_NCHITTEST)
			{
				// Reports the control as transparent to hit tests, so mouse input reaches the
				// window beneath.
				m.Result = (IntPtr)HTTRANSPARENT;
				return;
			}

			base.WndProc(ref m);
		}

		/// <summary> 
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナーで生成されたコード

		private void InitializeComponent()
		{
			this.pictureBox_icon = new TransparentPicturebox();
			this.pictureBox_dark = new TransparentPicturebox();
			this.pictureBox_bar = new TransparentPicturebox();
			this.pictureBox_battery = new TransparentPicturebox();
			this.pictureBox_transparent = new TransparentPicturebox();
			this.label_vol = new TransparentLabel();
			this.label_name = new TransparentLabel();
			((ISupportInitialize)(this.pictureBox_icon)).BeginInit();
			((ISupportInitialize)(this.pictureBox_dark)).BeginInit();
			((ISupportInitialize)(this.pictureBox_bar)).BeginInit();
			((ISupportInitialize)(this.pictureBox_battery)).BeginInit();
			((ISupportInitialize)(this.pictureBox_transparent)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox_icon
			// 
			this.pictureBox_icon.BackColor = SystemColors.ControlDark;
			this.pictureBox_icon.BackgroundImageLayout = ImageLayout.Center;
			this.pictureBox_icon.Image = Resources.bluetooth32;
			this.pictureBox_icon.Location = new Point(6, 6);
			this.pictureBox_icon.Margin = new Padding(0);
			this.pictureBox_icon.Name = "pictureBox_icon";
			this.pictureBox_icon.Size = new Size(20, 20);
			this.pictureBox_icon.SizeMode = PictureBoxSizeMode.StretchImage;
			this.pictureBox_icon.TabIndex = 0;
			this.pictureBox_icon.TabStop = false;
			// 
			// pictureBox_dark
			// 
			this.pictureBox_dark.BackColor = SystemColors.ControlDark;
			this.pictureBox_dark.BackgroundImageLayout = ImageLayout.Center;
			this.pictureBox_dark.Location = new Point(0, 0);
			this.pictureBox_dark.Margin = new Padding(0);
			this.pictureBox_dark.Name = "pictureBox_dark";
			this.pictureBox_dark.Size = new Size(32, 32);
			this.pictureBox_dark.SizeMode = PictureBoxSizeMode.StretchImage;
			this.pictureBox_dark.TabIndex = 6;
			this.pictureBox_dark.TabStop = false;
			// 
			// pictureBox_bar
			// 
			this.pictureBox_bar.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.pictureBox_bar.BackColor = SystemColors.ControlDarkDark;
			this.pictureBox_bar.Location = new Point(241, 12);
			this.pictureBox_bar.Name = "pictureBox_bar";
			this.pictureBox_bar.Size = new Size(16, 8);
			this.pictureBox_bar.TabIndex = 4;
			this.pictureBox_bar.TabStop = false;
			// 
			// pictureBox_battery
			// 
			this.pictureBox_battery.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.pictureBox_battery.BackgroundImageLayout = ImageLayout.Center;
			this.pictureBox_battery.Image = Resources.battery32;
			this.pictureBox_battery.Location = new Point(237, 3);
			this.pictureBox_battery.Margin = new Padding(0);
			this.pictureBox_battery.Name = "pictureBox_battery";
			this.pictureBox_battery.Size = new Size(26, 26);
			this.pictureBox_battery.SizeMode = PictureBoxSizeMode.StretchImage;
			this.pictureBox_battery.TabIndex = 3;
			this.pictureBox_battery.TabStop = false;
			// 
			// pictureBox_transparent
			// 
			this.pictureBox_transparent.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.pictureBox_transparent.BackColor = Color.Transparent;
			this.pictureBox_transparent.Location = new Point(230, 0);
			this.pictureBox_transparent.Name = "pictureBox_transparent";
			this.pictureBox_transparent.Size = new Size(38, 32);
			this.pictureBox_transparent.TabIndex = 5;
			this.pictureBox_transparent.TabStop = false;
			// 
			// label_vol
			// 
			this.label_vol.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.label_vol.BackColor = Color.Transparent;
			this.label_vol.Font = new Font("メイリオ", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
			this.label_vol.ForeColor = Color.FromArgb(48, 48, 48);
			this.label_vol.Location = new Point(192, 17);
			this.label_vol.Name = "label_vol";
			this.label_vol.Size = new Size(40, 17);
			this.label_vol.TabIndex = 2;
			this.label_vol.Text = "100%";
			this.label_vol.TextAlign = ContentAlignment.TopRight;
			// 
			// label_name
			// 
			this.label_name.AutoSize = true;
			this.label_name.BackColor = Color.Transparent;
			this.label_name.Font = new Font("メイリオ", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
			this.label_name.ForeColor = Color.FromArgb(48, 48, 48);
			this.label_name.Location = new Point(38, 1);
			this.label_name.Name = "label_name";
			this.label_name.Size = new Size(164, 20);
			this.label_name.TabIndex = 1;
			this.label_name.Text = "Bluetooth_device_name";
			// 
			// BleDeviceBatteryStatus
			// 
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.ControlLight;
			this.Controls.Add(this.pictureBox_icon);
			this.Controls.Add(this.pictureBox_dark);
			this.Controls.Add(this.pictureBox_bar);
			this.Controls.Add(this.pictureBox_battery);
			this.Controls.Add(this.pictureBox_transparent);
			this.Controls.Add(this.label_vol);
			this.Controls.Add(this.label_name);
			this.Name = "BleDeviceBatteryStatus";
			this.Size = new Size(268, 32);
			this.Paint += new PaintEventHandler(this.BleDeviceBatteryStatus_Paint);
			((ISupportInitialize)(this.pictureBox_icon)).EndInit();
			((ISupportInitialize)(this.pictureBox_dark)).EndInit();
			((ISupportInitialize)(this.pictureBox_bar)).EndInit();
			((ISupportInitialize)(this.pictureBox_battery)).EndInit();
			((ISupportInitialize)(this.pictureBox_transparent)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private TransparentPicturebox pictureBox_icon;
		private TransparentLabel label_name;
		private TransparentLabel label_vol;
		private TransparentPicturebox pictureBox_battery;
		private TransparentPicturebox pictureBox_bar;
		private TransparentPicturebox pictureBox_transparent;
		private TransparentPicturebox pictureBox_dark;

		#endregion
	}
}
