using System.Windows.Forms;
using System;
using System.Drawing;
namespace TELTATRO.LicensingKit {
	partial class CredentialsDialog {
		private System.ComponentModel.IContainer components;
		private TextBox mProxyPassword;
		private Label label3;
		private TextBox mProxyUsername;
		private Label label4;
		private Button button1;
		private Button button2;
		private CheckBox mSaveCredentials;

		public string Username {
			get {
				return mProxyUsername.Text.Trim();
			}
		}
		public string Password {
			get {
				return mProxyPassword.Text.Trim();
			}
		}

		public bool SaveCredentials {
			get {
				return mSaveCredentials.Checked;
			}
		}

		public CredentialsDialog() {
			InitializeComponent();
			HelpSystemCSHID = "XXX";
		}

		public override void InitLocalizedStrings() {
			base.InitLocalizedStrings();
			label3.Text = S.Get(179, "Password");
			label4.Text = S.Get(180, "Username");
			button1.Text = TELTATRO.AppKit.SharedStrings.DialogOK;
			button2.Text = TELTATRO.AppKit.SharedStrings.DialogCancel;
			mSaveCredentials.Text = S.Get(181, "Save Credentials");
			Text = S.Get(182, "Proxy Credentials");
		}

		protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e) {
			if (!ValidateNonEmpty(mProxyUsername, S.Get(183, "Proxy Username"))) {
				e.Cancel = true;
				return;
			}
			if (!ValidateNonEmpty(mProxyPassword, S.Get(184, "Proxy Password"))) {
				e.Cancel = true;
				return;
			}
			base.OnValidateInput(e);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			mProxyPassword = new TextBox();
			label3 = new Label();
			mProxyUsername = new TextBox();
			label4 = new Label();
			button1 = new Button();
			button2 = new Button();
			mSaveCredentials = new CheckBox();
			SuspendLayout();
			// 
			// mProxyPassword
			// 
			mProxyPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			mProxyPassword.Location = new Point(110, 45);
			mProxyPassword.Name = "mProxyPassword";
			mProxyPassword.PasswordChar = '*';
			mProxyPassword.Size = new Size(236, 20);
			mProxyPassword.TabIndex = 3;
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new Point(12, 48);
			label3.Name = "label3";
			label3.Size = new Size(53, 13);
			label3.TabIndex = 2;
			label3.Text = "Password";
			// 
			// mProxyUsername
			// 
			mProxyUsername.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			mProxyUsername.Location = new Point(110, 19);
			mProxyUsername.Name = "mProxyUsername";
			mProxyUsername.Size = new Size(236, 20);
			mProxyUsername.TabIndex = 1;
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Location = new Point(12, 22);
			label4.Name = "label4";
			label4.Size = new Size(55, 13);
			label4.TabIndex = 0;
			label4.Text = "Username";
			// 
			// button1
			// 
			button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			button1.DialogResult = DialogResult.OK;
			button1.Location = new Point(150, 106);
			button1.Name = "button1";
			button1.Size = new Size(95, 28);
			button1.TabIndex = 5;
			button1.Text = "OK";
			button1.UseVisualStyleBackColor = true;
			// 
			// button2
			// 
			button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			button2.DialogResult = DialogResult.Cancel;
			button2.Location = new Point(251, 106);
			button2.Name = "button2";
			button2.Size = new Size(95, 28);
			button2.TabIndex = 6;
			button2.Text = "Cancel";
			button2.UseVisualStyleBackColor = true;
			// 
			// mSaveCredentials
			// 
			mSaveCredentials.AutoSize = true;
			mSaveCredentials.Location = new Point(15, 81);
			mSaveCredentials.Name = "mSaveCredentials";
			mSaveCredentials.Size = new Size(106, 17);
			mSaveCredentials.TabIndex = 4;
			mSaveCredentials.Text = "Save Credentials";
			mSaveCredentials.UseVisualStyleBackColor = true;
			// 
			// CredentialsDialog
			// 
			AutoScaleMode = AutoScaleMode.Inherit;
			ClientSize = new Size(358, 148);
			Controls.Add(mSaveCredentials);
			Controls.Add(button2);
			Controls.Add(button1);
			Controls.Add(mProxyPassword);
			Controls.Add(label3);
			Controls.Add(mProxyUsername);
			Controls.Add(label4);
			Name = "CredentialsDialog";
			Text = "Proxy Credentials";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
