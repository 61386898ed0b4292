using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using System;
using System.Windows.Forms;
using TELTATRO.CommonInterfacesKit;
using System.ComponentModel;
using System.Drawing;

namespace TELTATRO.LicensingKit
{
	partial class EnterLicenseSelectMethodDialogPage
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
		private void InitializeComponent()
		{
			this.web = new System.Windows.Forms.RadioButton();
			this.phone = new System.Windows.Forms.RadioButton();
			this.sync_Method = new System.Windows.Forms.GroupBox();
			this.sync_UseProxyConnection = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.mInfoLabel = new System.Windows.Forms.Label();
			this.sync_Method.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// web
			// 
			this.web.AutoSize = true;
			this.web.Location = new System.Drawing.Point(23, 33);
			this.web.Name = "web";
			this.web.Size = new System.Drawing.Size(145, 17);
			this.web.TabIndex = 0;
			this.web.Tag = "web";
			this.web.Text = "Activate over the Internet";
			// 
			// phone
			// 
			this.phone.AutoSize = true;
			this.phone.Location = new System.Drawing.Point(23, 94);
			this.phone.Name = "phone";
			this.phone.Size = new System.Drawing.Size(139, 17);
			this.phone.TabIndex = 2;
			this.phone.Tag = "phone";
			this.phone.Text = "Activate over the phone";
			// 
			// sync_Method
			// 
			this.sync_Method.Controls.Add(this.sync_UseProxyConnection);
			this.sync_Method.Controls.Add(this.web);
			this.sync_Method.Controls.Add(this.phone);
			this.sync_Method.Location = new System.Drawing.Point(23, 25);
			this.sync_Method.Name = "sync_Method";
			this.sync_Method.Size = new System.Drawing.Size(204, 168);
			this.sync_Method.TabIndex = 26;
			this.sync_Method.TabStop = false;
			this.sync_Method.Text = "Action";
			// 
			// sync_UseProxyConnection
			// 
			this.sync_UseProxyConnection.AutoSize = true;
			this.sync_UseProxyConnection.Enabled = false;
			this.sync_UseProxyConnection.Location = new System.Drawing.Point(42, 63);
			this.sync_UseProxyConnection.Name = "sync_UseProxyConnection";
			this.sync_UseProxyConnection.Size = new System.Drawing.Size(105, 17);
			this.sync_UseProxyConnection.TabIndex = 1;
			this.sync_UseProxyConnection.Text = "Use proxy server";
			this.sync_UseProxyConnection.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.mInfoLabel);
			this.groupBox1.Location = new System.Drawing.Point(242, 25);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(344, 168);
			this.groupBox1.TabIndex = 28;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Info";
			// 
			// mInfoLabel
			// 
			this.mInfoLabel.Location = new System.Drawing.Point(17, 27);
			this.mInfoLabel.Name = "mInfoLabel";
			this.mInfoLabel.Size = new System.Drawing.Size(309, 119);
			this.mInfoLabel.TabIndex = 0;
			// 
			// EnterLicenseSelectMethodDialogPage
			// 
			this.ClientSize = new System.Drawing.Size(628, 246);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.sync_Method);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(625, 256);
			this.Name = "EnterLicenseSelectMethodDialogPage";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Start";
			this.sync_Method.ResumeLayout(false);
			this.sync_Method.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private RadioButton web;
		private RadioButton phone;
		private GroupBox sync_Method;
		private GroupBox groupBox1;
		private Label mInfoLabel;
		private CheckBox sync_UseProxyConnection;
	}
}
