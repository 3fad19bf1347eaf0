namespace Wizard
{
    partial class FrmWizard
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
            this.components = new System.ComponentModel.Container();
            this.lblStep = new System.Windows.Forms.Label();
            this.pnlStep1 = new System.Windows.Forms.Panel();
            this.lblSagawaUserId = new System.Windows.Forms.Label();
            this.txtSagawaUserId = new System.Windows.Forms.TextBox();
            this.lblSagawaUserPass = new System.Windows.Forms.Label();
            this.txtSagawaUserPass = new System.Windows.Forms.TextBox();
            this.btnLoginTest = new System.Windows.Forms.Button();
            this.lblLoginTestResult = new System.Windows.Forms.Label();
            this.pnlStep2 = new System.Windows.Forms.Panel();
            this.lblPrinterSagawa = new System.Windows.Forms.Label();
            this.cmbPrinterSagawa = new System.Windows.Forms.ComboBox();
            this.lblTraySagawa = new System.Windows.Forms.Label();
            this.cmbTraySagawa = new System.Windows.Forms.ComboBox();
            this.pnlStep3 = new System.Windows.Forms.Panel();
            this.lblPrinterPickingList = new System.Windows.Forms.Label();
            this.cmbPrinterPickingList = new System.Windows.Forms.ComboBox();
            this.lblTrayPickingList = new System.Windows.Forms.Label();
            this.cmbTrayPickingList = new System.Windows.Forms.ComboBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.timerLoginTest = new System.Windows.Forms.Timer(this.components);
            this.pnlStep1.SuspendLayout();
            this.pnlStep2.SuspendLayout();
            this.pnlStep3.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblStep
            // 
            this.lblStep.Location = new System.Drawing.Point(12, 12);
            this.lblStep.Name = "lblStep";
            this.lblStep.Size = new System.Drawing.Size(416, 30);
            this.lblStep.TabIndex = 0;
            this.lblStep.Text = "手順 1 / 3";
            // 
            // pnlStep1
            // 
            this.pnlStep1.Controls.Add(this.lblSagawaUserId);
            this.pnlStep1.Controls.Add(this.txtSagawaUserId);
            this.pnlStep1.Controls.Add(this.lblSagawaUserPass);
            this.pnlStep1.Controls.Add(this.txtSagawaUserPass);
            this.pnlStep1.Controls.Add(this.btnLoginTest);
            this.pnlStep1.Controls.Add(this.lblLoginTestResult);
            this.pnlStep1.Location = new System.Drawing.Point(12, 48);
            this.pnlStep1.Name = "pnlStep1";
            this.pnlStep1.Size = new System.Drawing.Size(416, 150);
            this.pnlStep1.TabIndex = 1;
            // 
            // lblSagawaUserId
            // 
            this.lblSagawaUserId.AutoSize = true;
            this.lblSagawaUserId.Location = new System.Drawing.Point(10, 13);
            this.lblSagawaUserId.Name = "lblSagawaUserId";
            this.lblSagawaUserId.Size = new System.Drawing.Size(54, 12);
            this.lblSagawaUserId.TabIndex = 0;
            this.lblSagawaUserId.Text = "ログインID";
            // 
            // txtSagawaUserId
            // 
            this.txtSagawaUserId.Location = new System.Drawing.Point(110, 10);
            this.txtSagawaUserId.Name = "txtSagawaUserId";
            this.txtSagawaUserId.Size = new System.Drawing.Size(280, 19);
            this.txtSagawaUserId.TabIndex = 1;
            // 
            // lblSagawaUserPass
            // 
            this.lblSagawaUserPass.AutoSize = true;
            this.lblSagawaUserPass.Location = new System.Drawing.Point(10, 40);
            this.lblSagawaUserPass.Name = "lblSagawaUserPass";
            this.lblSagawaUserPass.Size = new System.Drawing.Size(52, 12);
            this.lblSagawaUserPass.TabIndex = 2;
            this.lblSagawaUserPass.Text = "パスワード";
            // 
            // txtSagawaUserPass
            // 
            this.txtSagawaUserPass.Location = new System.Drawing.Point(110, 37);
            this.txtSagawaUserPass.Name = "txtSagawaUserPass";
            this.txtSagawaUserPass.Size = new System.Drawing.Size(280, 19);
            this.txtSagawaUserPass.TabIndex = 3;
            this.txtSagawaUserPass.UseSystemPasswordChar = true;
            // 
            // btnLoginTest
            // 
            this.btnLoginTest.Location = new System.Drawing.Point(110, 66);
            this.btnLoginTest.Name = "btnLoginTest";
            this.btnLoginTest.Size = new System.Drawing.Size(100, 23);
            this.btnLoginTest.TabIndex = 4;
            this.btnLoginTest.Text = "ログイン確認";
            this.btnLoginTest.UseVisualStyleBackColor = true;
            this.btnLoginTest.Click += new System.EventHandler(this.btnLoginTest_Click);
            // 
            // lblLoginTestResult
            // 
            this.lblLoginTestResult.AutoSize = true;
            this.lblLoginTestResult.Location = new System.Drawing.Point(216, 71);
            this.lblLoginTestResult.Name = "lblLoginTestResult";
            this.lblLoginTestResult.Size = new System.Drawing.Size(0, 12);
            this.lblLoginTestResult.TabIndex = 5;
            // 
            // pnlStep2
            // 
            this.pnlStep2.Controls.Add(this.lblPrinterSagawa);
            this.pnlStep2.Controls.Add(this.cmbPrinterSagawa);
            this.pnlStep2.Controls.Add(this.lblTraySagawa);
            this.pnlStep2.Controls.Add(this.cmbTraySagawa);
            this.pnlStep2.Location = new System.Drawing.Point(12, 48);
            this.pnlStep2.Name = "pnlStep2";
            this.pnlStep2.Size = new System.Drawing.Size(416, 150);
            this.pnlStep2.TabIndex = 2;
            this.pnlStep2.Visible = false;
            // 
            // lblPrinterSagawa
            // 
            this.lblPrinterSagawa.AutoSize = true;
            this.lblPrinterSagawa.Location = new System.Drawing.Point(10, 13);
            this.lblPrinterSagawa.Name = "lblPrinterSagawa";
            this.lblPrinterSagawa.Size = new System.Drawing.Size(52, 12);
            this.lblPrinterSagawa.TabIndex = 0;
            this.lblPrinterSagawa.Text = "プリンター";
            // 
            // cmbPrinterSagawa
            // 
            this.cmbPrinterSagawa.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinterSagawa.FormattingEnabled = true;
            this.cmbPrinterSagawa.Location = new System.Drawing.Point(110, 10);
            this.cmbPrinterSagawa.Name = "cmbPrinterSagawa";
            this.cmbPrinterSagawa.Size = new System.Drawing.Size(280, 20);
            this.cmbPrinterSagawa.TabIndex = 1;
            this.cmbPrinterSagawa.SelectedIndexChanged += new System.EventHandler(this.cmbPrinterSagawa_SelectedIndexChanged);
            // 
            // lblTraySagawa
            // 
            this.lblTraySagawa.AutoSize = true;
            this.lblTraySagawa.Location = new System.Drawing.Point(10, 40);
            this.lblTraySagawa.Name = "lblTraySagawa";
            this.lblTraySagawa.Size = new System.Drawing.Size(31, 12);
            this.lblTraySagawa.TabIndex = 2;
            this.lblTraySagawa.Text = "トレイ";
            // 
            // cmbTraySagawa
            // 
            this.cmbTraySagawa.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTraySagawa.FormattingEnabled = true;
            this.cmbTraySagawa.Location = new System.Drawing.Point(110, 37);
            this.cmbTraySagawa.Name = "cmbTraySagawa";
            this.cmbTraySagawa.Size = new System.Drawing.Size(280, 20);
            this.cmbTraySagawa.TabIndex = 3;
            // 
            // pnlStep3
            // 
            this.pnlStep3.Controls.Add(this.lblPrinterPickingList);
            this.pnlStep3.Controls.Add(this.cmbPrinterPickingList);
            this.pnlStep3.Controls.Add(this.lblTrayPickingList);
            this.pnlStep3.Controls.Add(this.cmbTrayPickingList);
            this.pnlStep3.Location = new System.Drawing.Point(12, 48);
            this.pnlStep3.Name = "pnlStep3";
            this.pnlStep3.Size = new System.Drawing.Size(416, 150);
            this.pnlStep3.TabIndex = 3;
            this.pnlStep3.Visible = false;
            // 
            // lblPrinterPickingList
            // 
            this.lblPrinterPickingList.AutoSize = true;
            this.lblPrinterPickingList.Location = new System.Drawing.Point(10, 13);
            this.lblPrinterPickingList.Name = "lblPrinterPickingList";
            this.lblPrinterPickingList.Size = new System.Drawing.Size(52, 12);
            this.lblPrinterPickingList.TabIndex = 0;
            this.lblPrinterPickingList.Text = "プリンター";
            // 
            // cmbPrinterPickingList
            // 
            this.cmbPrinterPickingList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinterPickingList.FormattingEnabled = true;
            this.cmbPrinterPickingList.Location = new System.Drawing.Point(110, 10);
            this.cmbPrinterPickingList.Name = "cmbPrinterPickingList";
            this.cmbPrinterPickingList.Size = new System.Drawing.Size(280, 20);
            this.cmbPrinterPickingList.TabIndex = 1;
            this.cmbPrinterPickingList.SelectedIndexChanged += new System.EventHandler(this.cmbPrinterPickingList_SelectedIndexChanged);
            // 
            // lblTrayPickingList
            // 
            this.lblTrayPickingList.AutoSize = true;
            this.lblTrayPickingList.Location = new System.Drawing.Point(10, 40);
            this.lblTrayPickingList.Name = "lblTrayPickingList";
            this.lblTrayPickingList.Size = new System.Drawing.Size(31, 12);
            this.lblTrayPickingList.TabIndex = 2;
            this.lblTrayPickingList.Text = "トレイ";
            // 
            // cmbTrayPickingList
            // 
            this.cmbTrayPickingList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrayPickingList.FormattingEnabled = true;
            this.cmbTrayPickingList.Location = new System.Drawing.Point(110, 37);
            this.cmbTrayPickingList.Name = "cmbTrayPickingList";
            this.cmbTrayPickingList.Size = new System.Drawing.Size(280, 20);
            this.cmbTrayPickingList.TabIndex = 3;
            // 
            // btnBack
            // 
            this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBack.Location = new System.Drawing.Point(110, 215);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 4;
            this.btnBack.Text = "戻る";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(191, 215);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 5;
            this.btnNext.Text = "次へ";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFinish.Location = new System.Drawing.Point(272, 215);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 23);
            this.btnFinish.TabIndex = 6;
            this.btnFinish.Text = "完了";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(353, 215);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // timerLoginTest
            // 
            this.timerLoginTest.Interval = 500;
            this.timerLoginTest.Tick += new System.EventHandler(this.timerLoginTest_Tick);
            // 
            // FrmWizard
            // 
            this.AcceptButton = this.btnNext;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(440, 250);
            this.Controls.Add(this.lblStep);
            this.Controls.Add(this.pnlStep1);
            this.Controls.Add(this.pnlStep2);
            this.Controls.Add(this.pnlStep3);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "送り状自動印刷2 設定ウィザード";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmWizard_FormClosed);
            this.Load += new System.EventHandler(this.FrmWizard_Load);
            this.pnlStep1.ResumeLayout(false);
            this.pnlStep1.PerformLayout();
            this.pnlStep2.ResumeLayout(false);
            this.pnlStep2.PerformLayout();
            this.pnlStep3.ResumeLayout(false);
            this.pnlStep3.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label lblStep;
        private System.Windows.Forms.Panel pnlStep1;
        private System.Windows.Forms.Label lblSagawaUserId;
        internal System.Windows.Forms.TextBox txtSagawaUserId;
        private System.Windows.Forms.Label lblSagawaUserPass;
        internal System.Windows.Forms.TextBox txtSagawaUserPass;
        internal System.Windows.Forms.Button btnLoginTest;
        internal System.Windows.Forms.Label lblLoginTestResult;
        private System.Windows.Forms.Panel pnlStep2;
        private System.Windows.Forms.Label lblPrinterSagawa;
        internal System.Windows.Forms.ComboBox cmbPrinterSagawa;
        private System.Windows.Forms.Label lblTraySagawa;
        internal System.Windows.Forms.ComboBox cmbTraySagawa;
        private System.Windows.Forms.Panel pnlStep3;
        private System.Windows.Forms.Label lblPrinterPickingList;
        internal System.Windows.Forms.ComboBox cmbPrinterPickingList;
        private System.Windows.Forms.Label lblTrayPickingList;
        internal System.Windows.Forms.ComboBox cmbTrayPickingList;
        internal System.Windows.Forms.Button btnBack;
        internal System.Windows.Forms.Button btnNext;
        internal System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Timer timerLoginTest;
    }
}
