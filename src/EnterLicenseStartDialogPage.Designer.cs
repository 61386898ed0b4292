using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using System.Windows.Forms;
using TELTATRO.CommonInterfacesKit;
using System.ComponentModel;
using System.Drawing;

namespace TELTATRO.LicensingKit
{
	partial class EnterLicenseStartDialogPage
	{
		#region Windows Forms Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.label4 = new System.Windows.Forms.Label();
			this.sync_LicenseKey = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mPurchase = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 47);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(75, 13);
			this.label4.TabIndex = 21;
			this.label4.Text = "License Code:";
			// 
			// sync_LicenseKey
			// 
			this.sync_LicenseKey.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.sync_LicenseKey.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.sync_LicenseKey.Location = new System.Drawing.Point(13, 71);
			this.sync_LicenseKey.Name = "sync_LicenseKey";
			this.sync_LicenseKey.Size = new System.Drawing.Size(623, 20);
			this.sync_LicenseKey.TabIndex = 22;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 19);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(383, 13);
			this.label1.TabIndex = 23;
			this.label1.Text = "Enter the license code or copy and paste it from the download notification email:" +
			"";
			// 
			// mPurchase
			// 
			this.mPurchase.Location = new System.Drawing.Point(13, 150);
			this.mPurchase.Name = "mPurchase";
			this.mPurchase.Size = new System.Drawing.Size(168, 23);
			this.mPurchase.TabIndex = 24;
			this.mPurchase.Text = "Purchase License...";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 125);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(530, 13);
			this.label2.TabIndex = 25;
			this.label2.Text = "If you do not have a license code, click the button below and purchase one direct" +
			"ly from zenretra.com.";
			// 
			// EnterLicenseStartDialogPage
			// 
			this.ClientSize = new System.Drawing.Size(663, 216);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.mPurchase);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.sync_LicenseKey);
			this.Controls.Add(this.label4);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(579, 230);
			this.Name = "EnterLicenseStartDialogPage";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Start";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label label4;
		private TextBox sync_LicenseKey;
		private Label label1;
		private Button mPurchase;
		private Label label2;
	}
}
