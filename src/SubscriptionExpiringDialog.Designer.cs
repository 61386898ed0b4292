namespace TELTATRO.LicensingKit
{
	partial class SubscriptionExpiringDialog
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.mOk = new System.Windows.Forms.Button();
			this.mBuyNow = new System.Windows.Forms.Button();
			this.mMessage = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// mOk
			// 
			this.mOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.mOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOk.Location = new System.Drawing.Point(134, 131);
			this.mOk.Name = "mOk";
			this.mOk.Size = new System.Drawing.Size(114, 26);
			this.mOk.TabIndex = 0;
			this.mOk.Text = "Not Now";
			this.mOk.UseVisualStyleBackColor = true;
			// 
			// mBuyNow
			// 
			this.mBuyNow.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.mBuyNow.Location = new System.Drawing.Point(254, 131);
			this.mBuyNow.Name = "mBuyNow";
			this.mBuyNow.Size = new System.Drawing.Size(114, 26);
			this.mBuyNow.TabIndex = 1;
			this.mBuyNow.Text = "Buy Now";
			this.mBuyNow.UseVisualStyleBackColor = true;
			// 
			// mMessage
			// 
			this.mMessage.AcceptsTab = true;
			this.mMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.mMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.mMessage.Location = new System.Drawing.Point(12, 9);
			this.mMessage.Name = "mMessage";
			this.mMessage.ReadOnly = true;
			this.mMessage.Size = new System.Drawing.Size(356, 116);
			this.mMessage.TabIndex = 2;
			this.mMessage.Text = "";
			// 
			// SubscriptionExpiringDialog
			// 
			this.AcceptButton = this.mOk;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(380, 166);
			this.Controls.Add(this.mMessage);
			this.Controls.Add(this.mBuyNow);
			this.Controls.Add(this.mOk);
			this.MinimumSize = new System.Drawing.Size(396, 205);
			this.Name = "SubscriptionExpiringDialog";
			this.Text = "Subscription Expiring";
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Button mOk;
		private System.Windows.Forms.Button mBuyNow;
		private System.Windows.Forms.RichTextBox mMessage;
	}
}
