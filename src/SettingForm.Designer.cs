namespace BatteryGadget
{
    partial class SettingForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.checkBox_noconnected = new System.Windows.Forms.CheckBox();
            this.checkBox_zerobattery = new System.Windows.Forms.CheckBox();
            this.checkBox_autosize = new System.Windows.Forms.CheckBox();
            this.checkBox_colorbar = new System.Windows.Forms.CheckBox();
            this.checkBox_ble = new System.Windows.Forms.CheckBox();
            this.button_ok = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.checkBox_darkmode = new System.Windows.Forms.CheckBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.checkBox_startup = new System.Windows.Forms.CheckBox();
            this.checkBox_dwm = new System.Windows.Forms.CheckBox();
            this.checkBox_adjustup = new System.Windows.Forms.CheckBox();
            this.checkBox_top = new System.Windows.Forms.CheckBox();
            this.checkBox_unique = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // checkBox_noconnected
            // 
            this.checkBox_noconnected.AutoSize = true;
            this.checkBox_noconnected.Checked = true;
            this.checkBox_noconnected.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_noconnected.Location = new System.Drawing.Point(12, 12);
            this.checkBox_noconnected.Name = "checkBox_noconnected";
            this.checkBox_noconnected.Size = new System.Drawing.Size(150, 16);
            this.checkBox_noconnected.TabIndex = 0;
            this.checkBox_noconnected.Text = "未接続デバイスも表示する";
            this.checkBox_noconnected.UseVisualStyleBackColor = true;
            // 
            // checkBox_zerobattery
            // 
            this.checkBox_zerobattery.AutoSize = true;
            this.checkBox_zerobattery.Checked = true;
            this.checkBox_zerobattery.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_zerobattery.Location = new System.Drawing.Point(12, 56);
            this.checkBox_zerobattery.Name = "checkBox_zerobattery";
            this.checkBox_zerobattery.Size = new System.Drawing.Size(215, 16);
            this.checkBox_zerobattery.TabIndex = 1;
            this.checkBox_zerobattery.Text = "バッテリー残量が 0 のデバイスも表示する";
            this.checkBox_zerobattery.UseVisualStyleBackColor = true;
            // 
            // checkBox_autosize
            // 
            this.checkBox_autosize.AutoSize = true;
            this.checkBox_autosize.Checked = true;
            this.checkBox_autosize.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_autosize.Location = new System.Drawing.Point(12, 100);
            this.checkBox_autosize.Name = "checkBox_autosize";
            this.checkBox_autosize.Size = new System.Drawing.Size(173, 16);
            this.checkBox_autosize.TabIndex = 2;
            this.checkBox_autosize.Text = "ウィンドウの高さを自動調整する";
            this.checkBox_autosize.UseVisualStyleBackColor = true;
            // 
            // checkBox_colorbar
            // 
            this.checkBox_colorbar.AutoSize = true;
            this.checkBox_colorbar.Checked = true;
            this.checkBox_colorbar.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_colorbar.Location = new System.Drawing.Point(12, 78);
            this.checkBox_colorbar.Name = "checkBox_colorbar";
            this.checkBox_colorbar.Size = new System.Drawing.Size(216, 16);
            this.checkBox_colorbar.TabIndex = 3;
            this.checkBox_colorbar.Text = "バッテリー残量のカラーメーターを表示する";
            this.checkBox_colorbar.UseVisualStyleBackColor = true;
            // 
            // checkBox_ble
            // 
            this.checkBox_ble.AutoSize = true;
            this.checkBox_ble.Checked = true;
            this.checkBox_ble.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_ble.Location = new System.Drawing.Point(12, 232);
            this.checkBox_ble.Name = "checkBox_ble";
            this.checkBox_ble.Size = new System.Drawing.Size(208, 16);
            this.checkBox_ble.TabIndex = 4;
            this.checkBox_ble.Text = "Bluetooth Battery Monitorと連携する";
            this.toolTip.SetToolTip(this.checkBox_ble, "チェックするとBluetooth Battery Monitorからバッテリー残量の情報を取得します。");
            this.checkBox_ble.UseVisualStyleBackColor = true;
            // 
            // button_ok
            // 
            this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_ok.Location = new System.Drawing.Point(147, 262);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(61, 29);
            this.button_ok.TabIndex = 5;
            this.button_ok.Text = "Ok";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(214, 262);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(61, 29);
            this.button_cancel.TabIndex = 6;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            // 
            // checkBox_darkmode
            // 
            this.checkBox_darkmode.AutoSize = true;
            this.checkBox_darkmode.Checked = true;
            this.checkBox_darkmode.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_darkmode.Location = new System.Drawing.Point(12, 188);
            this.checkBox_darkmode.Name = "checkBox_darkmode";
            this.checkBox_darkmode.Size = new System.Drawing.Size(131, 16);
            this.checkBox_darkmode.TabIndex = 7;
            this.checkBox_darkmode.Text = "ダークモードを使用する";
            this.checkBox_darkmode.UseVisualStyleBackColor = true;
            // 
            // checkBox_startup
            // 
            this.checkBox_startup.AutoSize = true;
            this.checkBox_startup.Checked = true;
            this.checkBox_startup.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_startup.Location = new System.Drawing.Point(12, 210);
            this.checkBox_startup.Name = "checkBox_startup";
            this.checkBox_startup.Size = new System.Drawing.Size(158, 16);
            this.checkBox_startup.TabIndex = 8;
            this.checkBox_startup.Text = "ログイン時に自動で起動する";
            this.checkBox_startup.UseVisualStyleBackColor = true;
            // 
            // checkBox_dwm
            // 
            this.checkBox_dwm.AutoSize = true;
            this.checkBox_dwm.Checked = true;
            this.checkBox_dwm.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_dwm.Location = new System.Drawing.Point(12, 144);
            this.checkBox_dwm.Name = "checkBox_dwm";
            this.checkBox_dwm.Size = new System.Drawing.Size(244, 16);
            this.checkBox_dwm.TabIndex = 9;
            this.checkBox_dwm.Text = "ウィンドウの影や丸みをつける (要アプリ再起動)";
            this.toolTip.SetToolTip(this.checkBox_dwm, "チェックするとOS標準のウィンドウスタイルが適用されます");
            this.checkBox_dwm.UseVisualStyleBackColor = true;
            // 
            // checkBox_adjustup
            // 
            this.checkBox_adjustup.AutoSize = true;
            this.checkBox_adjustup.Checked = true;
            this.checkBox_adjustup.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_adjustup.Location = new System.Drawing.Point(12, 122);
            this.checkBox_adjustup.Name = "checkBox_adjustup";
            this.checkBox_adjustup.Size = new System.Drawing.Size(168, 16);
            this.checkBox_adjustup.TabIndex = 10;
            this.checkBox_adjustup.Text = "自動調整のとき上方向に調整";
            this.checkBox_adjustup.UseVisualStyleBackColor = true;
            // 
            // checkBox_top
            // 
            this.checkBox_top.AutoSize = true;
            this.checkBox_top.Checked = true;
            this.checkBox_top.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_top.Location = new System.Drawing.Point(12, 166);
            this.checkBox_top.Name = "checkBox_top";
            this.checkBox_top.Size = new System.Drawing.Size(133, 16);
            this.checkBox_top.TabIndex = 11;
            this.checkBox_top.Text = "常に最前面に表示する";
            this.checkBox_top.UseVisualStyleBackColor = true;
            // 
            // checkBox_unique
            // 
            this.checkBox_unique.AutoSize = true;
            this.checkBox_unique.Checked = true;
            this.checkBox_unique.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_unique.Location = new System.Drawing.Point(12, 34);
            this.checkBox_unique.Name = "checkBox_unique";
            this.checkBox_unique.Size = new System.Drawing.Size(148, 16);
            this.checkBox_unique.TabIndex = 12;
            this.checkBox_unique.Text = "重複デバイスを表示しない";
            this.toolTip.SetToolTip(this.checkBox_unique, "チェックすると名前の重複するデバイスを表示しません。");
            this.checkBox_unique.UseVisualStyleBackColor = true;
            // 
            // SettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(287, 305);
            this.ControlBox = false;
            this.Controls.Add(this.checkBox_unique);
            this.Controls.Add(this.checkBox_top);
            this.Controls.Add(this.checkBox_adjustup);
            this.Controls.Add(this.checkBox_dwm);
            this.Controls.Add(this.checkBox_startup);
            this.Controls.Add(this.checkBox_darkmode);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.button_ok);
            this.Controls.Add(this.checkBox_ble);
            this.Controls.Add(this.checkBox_colorbar);
            this.Controls.Add(this.checkBox_autosize);
            this.Controls.Add(this.checkBox_zerobattery);
            this.Controls.Add(this.checkBox_noconnected);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "SettingForm";
            this.Deactivate += new System.EventHandler(this.SettingForm_Deactivate);
            this.Load += new System.EventHandler(this.SettingForm_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SettingForm_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SettingForm_MouseMove);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox checkBox_noconnected;
        private System.Windows.Forms.CheckBox checkBox_zerobattery;
        private System.Windows.Forms.CheckBox checkBox_autosize;
        private System.Windows.Forms.CheckBox checkBox_colorbar;
        private System.Windows.Forms.CheckBox checkBox_ble;
        private System.Windows.Forms.Button button_ok;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.CheckBox checkBox_darkmode;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.CheckBox checkBox_startup;
        private System.Windows.Forms.CheckBox checkBox_dwm;
        private System.Windows.Forms.CheckBox checkBox_adjustup;
        private System.Windows.Forms.CheckBox checkBox_top;
        private System.Windows.Forms.CheckBox checkBox_unique;
    }
}
