using System.Windows.Forms;
using System.Drawing;
namespace TELTATRO.LicensingKit {
	partial class LicensingTimeoutDialog {
		private System.ComponentModel.IContainer components;
		private Label label1;
		private Button mRequestSession;
		private Button mCancel;

		public LicenseController Controller { get; set; }

		public LicensingTimeoutDialog() {
			InitializeComponent(); 
			label1.Text = S.Get(177, "Your connection to the TorbeTra Software servers has been inactive for some time. This has caused your floating license session to timeout. You must have an active internet connection in order to use your floating license. \n\nYou may request a new session or quit the program.");
		}

		public override void InitLocalizedStrings() {
			base.InitLocalizedStrings();
			mRequestSession.Text = S.Get(119, "New Session");
			mCancel.Text = S.Get(120, "Quit");
			Text = S.Get(121, "Session Timeout");
		}

		private void RequestSession() {
			if (Controller.RequestSession(true)) {
				DialogResult = System.Windows.Forms.DialogResult.OK;
			} else {
				UA.ConfirmOK(S.Get(287, "Unable to create a new session. Try again in a few minutes. This product will now close."));
				DialogResult = DialogResult.Cancel;
			}
			Close();
		}

		protected override bool OnControlClicked(Control c) {
			if (c == mRequestSession) {
				RequestSession();
				return true;
			}
			return base.OnControlClicked(c);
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
			label1 = new Label();
			mRequestSession = new Button();
			mCancel = new Button();
			SuspendLayout();
			// 
			// label1
			// 
			label1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			label1.Location = new Point(12, 9);
			label1.Name = "label1";
			label1.Size = new Size(384, 84);
			label1.TabIndex = 0;
			// 
			// mRequestSession
			// 
			mRequestSession.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mRequestSession.Location = new Point(143, 107);
			mRequestSession.Name = "mRequestSession";
			mRequestSession.Size = new Size(123, 23);
			mRequestSession.TabIndex = 1;
			mRequestSession.Text = "New Session";
			mRequestSession.UseVisualStyleBackColor = true;
			// 
			// mCancel
			// 
			mCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mCancel.DialogResult = DialogResult.Cancel;
			mCancel.Location = new Point(273, 107);
			mCancel.Name = "mCancel";
			mCancel.Size = new Size(123, 23);
			mCancel.TabIndex = 2;
			mCancel.Text = "Quit";
			mCancel.UseVisualStyleBackColor = true;
			// 
			// LicensingTimeoutDialog
			// 
			AutoScaleMode = AutoScaleMode.Inherit;
			CancelButton = mCancel;
			ClientSize = new Size(408, 143);
			Controls.Add(mCancel);
			Controls.Add(mRequestSession);
			Controls.Add(label1);
			Name = "LicensingTimeoutDialog";
			Text = "Session Timeout";
			ResumeLayout(false);
		}
	}
}
