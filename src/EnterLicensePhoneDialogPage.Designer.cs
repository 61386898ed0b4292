using System.Windows.Forms;

namespace TELTATRO.LicensingKit
{
	partial class EnterLicensePhoneDialogPage
	{
		#region Windows Forms Designer generated code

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
			this.mLicenseCodeLabel = new System.Windows.Forms.Label();
			this.mLicenseCode = new System.Windows.Forms.TextBox();
			this.mMachineIDLabel = new System.Windows.Forms.Label();
			this.mMachineID = new System.Windows.Forms.TextBox();
			this.mContactLabel = new System.Windows.Forms.Label();
			this.mActivationCodeLabel = new System.Windows.Forms.Label();
			this.sync_ActivationCode = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mLicenseCodeLabel
			// 
			this.mLicenseCodeLabel.AutoSize = true;
			this.mLicenseCodeLabel.Location = new System.Drawing.Point(21, 12);
			this.mLicenseCodeLabel.Name = "mLicenseCodeLabel";
			this.mLicenseCodeLabel.Text = "License Code:";
			// 
			// mLicenseCode
			// 
			this.mLicenseCode.Location = new System.Drawing.Point(117, 9);
			this.mLicenseCode.Name = "mLicenseCode";
			this.mLicenseCode.ReadOnly = true;
			this.mLicenseCode.Size = new System.Drawing.Size(329, 20);
			this.mLicenseCode.TabIndex = 1;
			// 
			// mMachineIDLabel
			// 
			this.mMachineIDLabel.AutoSize = true;
			this.mMachineIDLabel.Location = new System.Drawing.Point(21, 38);
			this.mMachineIDLabel.Name = "mMachineIDLabel";
			this.mMachineIDLabel.Text = "Machine ID:";
			// 
			// mMachineID
			// 
			this.mMachineID.Location = new System.Drawing.Point(117, 35);
			this.mMachineID.Name = "mMachineID";
			this.mMachineID.ReadOnly = true;
			this.mMachineID.Size = new System.Drawing.Size(329, 20);
			this.mMachineID.TabIndex = 2;
			// 
			// mContactLabel
			// 
			this.mContactLabel.Location = new System.Drawing.Point(21, 62);
			this.mContactLabel.Name = "mContactLabel";
			this.mContactLabel.Size = new System.Drawing.Size(425, 44);
			// 
			// mActivationCodeLabel
			// 
			this.mActivationCodeLabel.AutoSize = true;
			this.mActivationCodeLabel.Location = new System.Drawing.Point(21, 112);
			this.mActivationCodeLabel.Name = "mActivationCodeLabel";
			this.mActivationCodeLabel.Text = "Activation Code:";
			// 
			// sync_ActivationCode
			// 
			this.sync_ActivationCode.Location = new System.Drawing.Point(117, 109);
			this.sync_ActivationCode.Multiline = true;
			this.sync_ActivationCode.Name = "sync_ActivationCode";
			this.sync_ActivationCode.Size = new System.Drawing.Size(329, 60);
			this.sync_ActivationCode.TabIndex = 0;
			// 
			// EnterLicensePhoneDialogPage
			// 
			this.ClientSize = new System.Drawing.Size(468, 180);
			this.Controls.Add(this.sync_ActivationCode);
			this.Controls.Add(this.mActivationCodeLabel);
			this.Controls.Add(this.mContactLabel);
			this.Controls.Add(this.mMachineID);
			this.Controls.Add(this.mMachineIDLabel);
			this.Controls.Add(this.mLicenseCode);
			this.Controls.Add(this.mLicenseCodeLabel);
			this.MinimizeBox = false;
			this.Name = "EnterLicensePhoneDialogPage";
			this.Text = "Start";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label mLicenseCodeLabel;
		private TextBox mLicenseCode;
		private Label mMachineIDLabel;
		private TextBox mMachineID;
		private Label mContactLabel;
		private Label mActivationCodeLabel;
		private TextBox sync_ActivationCode;
	}
}
