namespace PrintInvoice
{
    partial class FrmSetting
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.grpSagawa = new System.Windows.Forms.GroupBox();
            this.lblSagawaUserId = new System.Windows.Forms.Label();
            this.txtSagawaUserId = new System.Windows.Forms.TextBox();
            this.lblSagawaUserPass = new System.Windows.Forms.Label();
            this.txtSagawaUserPass = new System.Windows.Forms.TextBox();
            this.lblPrinterSagawa = new System.Windows.Forms.Label();
            this.cmbPrinterSagawa = new System.Windows.Forms.ComboBox();
            this.lblTraySagawa = new System.Windows.Forms.Label();
            this.cmbTraySagawa = new System.Windows.Forms.ComboBox();
            this.grpPickingList = new System.Windows.Forms.GroupBox();
            this.lblPrinterPickingList = new System.Windows.Forms.Label();
            this.cmbPrinterPickingList = new System.Windows.Forms.ComboBox();
            this.lblTrayPickingList = new System.Windows.Forms.Label();
            this.cmbTrayPickingList = new System.Windows.Forms.ComboBox();
            this.grpYamato = new System.Windows.Forms.GroupBox();
            this.lblYamatoUserId = new System.Windows.Forms.Label();
            this.txtYamatoUserId = new System.Windows.Forms.TextBox();
            this.lblYamatoUserPass = new System.Windows.Forms.Label();
            this.txtYamatoUserPass = new System.Windows.Forms.TextBox();
            this.lblPrinterYamato = new System.Windows.Forms.Label();
            this.cmbPrinterYamato = new System.Windows.Forms.ComboBox();
            this.lblPrinterYamatoNekopos = new System.Windows.Forms.Label();
            this.cmbPrinterYamatoNekopos = new System.Windows.Forms.ComboBox();
            this.chkAutoStart = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpSagawa.SuspendLayout();
            this.grpPickingList.SuspendLayout();
            this.grpYamato.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpSagawa
            // 
            this.grpSagawa.Controls.Add(this.lblSagawaUserId);
            this.grpSagawa.Controls.Add(this.txtSagawaUserId);
            this.grpSagawa.Controls.Add(this.lblSagawaUserPass);
            this.grpSagawa.Controls.Add(this.txtSagawaUserPass);
            this.grpSagawa.Controls.Add(this.lblPrinterSagawa);
            this.grpSagawa.Controls.Add(this.cmbPrinterSagawa);
            this.grpSagawa.Controls.Add(this.lblTraySagawa);
            this.grpSagawa.Controls.Add(this.cmbTraySagawa);
            this.grpSagawa.Location = new System.Drawing.Point(12, 12);
            this.grpSagawa.Name = "grpSagawa";
            this.grpSagawa.Size = new System.Drawing.Size(396, 132);
            this.grpSagawa.TabIndex = 0;
            this.grpSagawa.TabStop = false;
            this.grpSagawa.Text = "佐川急便";
            // 
            // lblSagawaUserId
            // 
            this.lblSagawaUserId.AutoSize = true;
            this.lblSagawaUserId.Location = new System.Drawing.Point(10, 25);
            this.lblSagawaUserId.Name = "lblSagawaUserId";
            this.lblSagawaUserId.Size = new System.Drawing.Size(54, 12);
            this.lblSagawaUserId.TabIndex = 0;
            this.lblSagawaUserId.Text = "ログインID";
            // 
            // txtSagawaUserId
            // 
            this.txtSagawaUserId.Location = new System.Drawing.Point(120, 22);
            this.txtSagawaUserId.Name = "txtSagawaUserId";
            this.txtSagawaUserId.Size = new System.Drawing.Size(260, 19);
            this.txtSagawaUserId.TabIndex = 1;
            // 
            // lblSagawaUserPass
            // 
            this.lblSagawaUserPass.AutoSize = true;
            this.lblSagawaUserPass.Location = new System.Drawing.Point(10, 52);
            this.lblSagawaUserPass.Name = "lblSagawaUserPass";
            this.lblSagawaUserPass.Size = new System.Drawing.Size(52, 12);
            this.lblSagawaUserPass.TabIndex = 2;
            this.lblSagawaUserPass.Text = "パスワード";
            // 
            // txtSagawaUserPass
            // 
            this.txtSagawaUserPass.Location = new System.Drawing.Point(120, 49);
            this.txtSagawaUserPass.Name = "txtSagawaUserPass";
            this.txtSagawaUserPass.Size = new System.Drawing.Size(260, 19);
            this.txtSagawaUserPass.TabIndex = 3;
            this.txtSagawaUserPass.UseSystemPasswordChar = true;
            // 
            // lblPrinterSagawa
            // 
            this.lblPrinterSagawa.AutoSize = true;
            this.lblPrinterSagawa.Location = new System.Drawing.Point(10, 79);
            this.lblPrinterSagawa.Name = "lblPrinterSagawa";
            this.lblPrinterSagawa.Size = new System.Drawing.Size(52, 12);
            this.lblPrinterSagawa.TabIndex = 4;
            this.lblPrinterSagawa.Text = "プリンター";
            // 
            // cmbPrinterSagawa
            // 
            this.cmbPrinterSagawa.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinterSagawa.FormattingEnabled = true;
            this.cmbPrinterSagawa.Location = new System.Drawing.Point(120, 76);
            this.cmbPrinterSagawa.Name = "cmbPrinterSagawa";
            this.cmbPrinterSagawa.Size = new System.Drawing.Size(260, 20);
            this.cmbPrinterSagawa.TabIndex = 5;
            this.cmbPrinterSagawa.SelectedIndexChanged += new System.EventHandler(this.cmbPrinterSagawa_SelectedIndexChanged);
            // 
            // lblTraySagawa
            // 
            this.lblTraySagawa.AutoSize = true;
            this.lblTraySagawa.Location = new System.Drawing.Point(10, 106);
            this.lblTraySagawa.Name = "lblTraySagawa";
            this.lblTraySagawa.Size = new System.Drawing.Size(31, 12);
            this.lblTraySagawa.TabIndex = 6;
            this.lblTraySagawa.Text = "トレイ";
            // 
            // cmbTraySagawa
            // 
            this.cmbTraySagawa.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTraySagawa.FormattingEnabled = true;
            this.cmbTraySagawa.Location = new System.Drawing.Point(120, 103);
            this.cmbTraySagawa.Name = "cmbTraySagawa";
            this.cmbTraySagawa.Size = new System.Drawing.Size(260, 20);
            this.cmbTraySagawa.TabIndex = 7;
            // 
            // grpPickingList
            // 
            this.grpPickingList.Controls.Add(this.lblPrinterPickingList);
            this.grpPickingList.Controls.Add(this.cmbPrinterPickingList);
            this.grpPickingList.Controls.Add(this.lblTrayPickingList);
            this.grpPickingList.Controls.Add(this.cmbTrayPickingList);
            this.grpPickingList.Location = new System.Drawing.Point(12, 150);
            this.grpPickingList.Name = "grpPickingList";
            this.grpPickingList.Size = new System.Drawing.Size(396, 78);
            this.grpPickingList.TabIndex = 1;
            this.grpPickingList.TabStop = false;
            this.grpPickingList.Text = "ピッキングリスト";
            // 
            // lblPrinterPickingList
            // 
            this.lblPrinterPickingList.AutoSize = true;
            this.lblPrinterPickingList.Location = new System.Drawing.Point(10, 25);
            this.lblPrinterPickingList.Name = "lblPrinterPickingList";
            this.lblPrinterPickingList.Size = new System.Drawing.Size(52, 12);
            this.lblPrinterPickingList.TabIndex = 0;
            this.lblPrinterPickingList.Text = "プリンター";
            // 
            // cmbPrinterPickingList
            // 
            this.cmbPrinterPickingList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinterPickingList.FormattingEnabled = true;
            this.cmbPrinterPickingList.Location = new System.Drawing.Point(120, 22);
            this.cmbPrinterPickingList.Name = "cmbPrinterPickingList";
            this.cmbPrinterPickingList.Size = new System.Drawing.Size(260, 20);
            this.cmbPrinterPickingList.TabIndex = 1;
            this.cmbPrinterPickingList.SelectedIndexChanged += new System.EventHandler(this.cmbPrinterPickingList_SelectedIndexChanged);
            // 
            // lblTrayPickingList
            // 
            this.lblTrayPickingList.AutoSize = true;
            this.lblTrayPickingList.Location = new System.Drawing.Point(10, 52);
            this.lblTrayPickingList.Name = "lblTrayPickingList";
            this.lblTrayPickingList.Size = new System.Drawing.Size(31, 12);
            this.lblTrayPickingList.TabIndex = 2;
            this.lblTrayPickingList.Text = "トレイ";
            // 
            // cmbTrayPickingList
            // 
            this.cmbTrayPickingList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrayPickingList.FormattingEnabled = true;
            this.cmbTrayPickingList.Location = new System.Drawing.Point(120, 49);
            this.cmbTrayPickingList.Name = "cmbTrayPickingList";
            this.cmbTrayPickingList.Size = new System.Drawing.Size(260, 20);
            this.cmbTrayPickingList.TabIndex = 3;
            // 
            // grpYamato
            // 
            this.grpYamato.Controls.Add(this.lblYamatoUserId);
            this.grpYamato.Controls.Add(this.txtYamatoUserId);
            this.grpYamato.Controls.Add(this.lblYamatoUserPass);
            this.grpYamato.Controls.Add(this.txtYamatoUserPass);
            this.grpYamato.Controls.Add(this.lblPrinterYamato);
            this.grpYamato.Controls.Add(this.cmbPrinterYamato);
            this.grpYamato.Controls.Add(this.lblPrinterYamatoNekopos);
            this.grpYamato.Controls.Add(this.cmbPrinterYamatoNekopos);
            this.grpYamato.Location = new System.Drawing.Point(12, 234);
            this.grpYamato.Name = "grpYamato";
            this.grpYamato.Size = new System.Drawing.Size(396, 132);
            this.grpYamato.TabIndex = 2;
            this.grpYamato.TabStop = false;
            this.grpYamato.Text = "ヤマト運輸";
            // 
            // lblYamatoUserId
            // 
            this.lblYamatoUserId.AutoSize = true;
            this.lblYamatoUserId.Location = new System.Drawing.Point(10, 25);
            this.lblYamatoUserId.Name = "lblYamatoUserId";
            this.lblYamatoUserId.Size = new System.Drawing.Size(54, 12);
            this.lblYamatoUserId.TabIndex = 0;
            this.lblYamatoUserId.Text = "ログインID";
            // 
            // txtYamatoUserId
            // 
            this.txtYamatoUserId.Location = new System.Drawing.Point(120, 22);
            this.txtYamatoUserId.Name = "txtYamatoUserId";
            this.txtYamatoUserId.Size = new System.Drawing.Size(260, 19);
            this.txtYamatoUserId.TabIndex = 1;
            // 
            // lblYamatoUserPass
            // 
            this.lblYamatoUserPass.AutoSize = true;
            this.lblYamatoUserPass.Location = new System.Drawing.Point(10, 52);
            this.lblYamatoUserPass.Name = "lblYamatoUserPass";
            this.lblYamatoUserPass.Size = new System.Drawing.Size(52, 12);
            this.lblYamatoUserPass.TabIndex = 2;
            this.lblYamatoUserPass.Text = "パスワード";
            // 
            // txtYamatoUserPass
            // 
            this.txtYamatoUserPass.Location = new System.Drawing.Point(120, 49);
            this.txtYamatoUserPass.Name = "txtYamatoUserPass";
            this.txtYamatoUserPass.Size = new System.Drawing.Size(260, 19);
            this.txtYamatoUserPass.TabIndex = 3;
            this.txtYamatoUserPass.UseSystemPasswordChar = true;
            // 
            // lblPrinterYamato
            // 
            this.lblPrinterYamato.AutoSize = true;
            this.lblPrinterYamato.Location = new System.Drawing.Point(10, 79);
            this.lblPrinterYamato.Name = "lblPrinterYamato";
            this.lblPrinterYamato.Size = new System.Drawing.Size(52, 12);
            this.lblPrinterYamato.TabIndex = 4;
            this.lblPrinterYamato.Text = "プリンター";
            // 
            // cmbPrinterYamato
            // 
            this.cmbPrinterYamato.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinterYamato.FormattingEnabled = true;
            this.cmbPrinterYamato.Location = new System.Drawing.Point(120, 76);
            this.cmbPrinterYamato.Name = "cmbPrinterYamato";
            this.cmbPrinterYamato.Size = new System.Drawing.Size(260, 20);
            this.cmbPrinterYamato.TabIndex = 5;
            // 
            // lblPrinterYamatoNekopos
            // 
            this.lblPrinterYamatoNekopos.AutoSize = true;
            this.lblPrinterYamatoNekopos.Location = new System.Drawing.Point(10, 106);
            this.lblPrinterYamatoNekopos.Name = "lblPrinterYamatoNekopos";
            this.lblPrinterYamatoNekopos.Size = new System.Drawing.Size(104, 12);
            this.lblPrinterYamatoNekopos.TabIndex = 6;
            this.lblPrinterYamatoNekopos.Text = "ネコポス用プリンター";
            // 
            // cmbPrinterYamatoNekopos
            // 
            this.cmbPrinterYamatoNekopos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinterYamatoNekopos.FormattingEnabled = true;
            this.cmbPrinterYamatoNekopos.Location = new System.Drawing.Point(120, 103);
            this.cmbPrinterYamatoNekopos.Name = "cmbPrinterYamatoNekopos";
            this.cmbPrinterYamatoNekopos.Size = new System.Drawing.Size(260, 20);
            this.cmbPrinterYamatoNekopos.TabIndex = 7;
            // 
            // chkAutoStart
            // 
            this.chkAutoStart.AutoSize = true;
            this.chkAutoStart.Location = new System.Drawing.Point(22, 376);
            this.chkAutoStart.Name = "chkAutoStart";
            this.chkAutoStart.Size = new System.Drawing.Size(170, 16);
            this.chkAutoStart.TabIndex = 3;
            this.chkAutoStart.Text = "Windows起動時に自動起動する";
            this.chkAutoStart.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(252, 404);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(333, 404);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FrmSetting
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(420, 439);
            this.Controls.Add(this.grpSagawa);
            this.Controls.Add(this.grpPickingList);
            this.Controls.Add(this.grpYamato);
            this.Controls.Add(this.chkAutoStart);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSetting";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "設定";
            this.grpSagawa.ResumeLayout(false);
            this.grpSagawa.PerformLayout();
            this.grpPickingList.ResumeLayout(false);
            this.grpPickingList.PerformLayout();
            this.grpYamato.ResumeLayout(false);
            this.grpYamato.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.GroupBox grpSagawa;
        private System.Windows.Forms.Label lblSagawaUserId;
        internal System.Windows.Forms.TextBox txtSagawaUserId;
        private System.Windows.Forms.Label lblSagawaUserPass;
        internal System.Windows.Forms.TextBox txtSagawaUserPass;
        private System.Windows.Forms.Label lblPrinterSagawa;
        internal System.Windows.Forms.ComboBox cmbPrinterSagawa;
        private System.Windows.Forms.Label lblTraySagawa;
        internal System.Windows.Forms.ComboBox cmbTraySagawa;
        private System.Windows.Forms.GroupBox grpPickingList;
        private System.Windows.Forms.Label lblPrinterPickingList;
        internal System.Windows.Forms.ComboBox cmbPrinterPickingList;
        private System.Windows.Forms.Label lblTrayPickingList;
        internal System.Windows.Forms.ComboBox cmbTrayPickingList;
        private System.Windows.Forms.GroupBox grpYamato;
        private System.Windows.Forms.Label lblYamatoUserId;
        internal System.Windows.Forms.TextBox txtYamatoUserId;
        private System.Windows.Forms.Label lblYamatoUserPass;
        internal System.Windows.Forms.TextBox txtYamatoUserPass;
        private System.Windows.Forms.Label lblPrinterYamato;
        internal System.Windows.Forms.ComboBox cmbPrinterYamato;
        private System.Windows.Forms.Label lblPrinterYamatoNekopos;
        internal System.Windows.Forms.ComboBox cmbPrinterYamatoNekopos;
        internal System.Windows.Forms.CheckBox chkAutoStart;
        internal System.Windows.Forms.Button btnOk;
        internal System.Windows.Forms.Button btnCancel;
    }
}
