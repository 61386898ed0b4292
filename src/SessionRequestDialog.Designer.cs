namespace TELTATRO.LicensingKit
{
	partial class SessionRequestDialog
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
			this.mCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.mRequest = new System.Windows.Forms.Button();
			this.mRequestPanel = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.mProgress = new System.Windows.Forms.ProgressBar();
			this.mStatusPanel = new System.Windows.Forms.Panel();
			this.mStatus = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.mRequestPanel.SuspendLayout();
			this.mStatusPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mCancel
			// 
			this.mCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.mCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancel.Location = new System.Drawing.Point(330, 159);
			this.mCancel.Name = "mCancel";
			this.mCancel.Size = new System.Drawing.Size(89, 28);
			this.mCancel.TabIndex = 3;
			this.mCancel.Text = "Cancel";
			this.mCancel.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(15, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(404, 55);
			this.label1.TabIndex = 0;
			this.label1.Text = "In a few moments your product will attempt to create a session on the server. You may cancel this action which will cause your product to close.";
			// 
			// mRequest
			// 
			this.mRequest.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.mRequest.Location = new System.Drawing.Point(235, 159);
			this.mRequest.Name = "mRequest";
			this.mRequest.Size = new System.Drawing.Size(89, 28);
			this.mRequest.TabIndex = 2;
			this.mRequest.Text = "Request";
			this.mRequest.UseVisualStyleBackColor = true;
			// 
			// mRequestPanel
			// 
			this.mRequestPanel.Controls.Add(this.label2);
			this.mRequestPanel.Controls.Add(this.mProgress);
			this.mRequestPanel.Location = new System.Drawing.Point(15, 67);
			this.mRequestPanel.Name = "mRequestPanel";
			this.mRequestPanel.Size = new System.Drawing.Size(404, 75);
			this.mRequestPanel.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 17);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(240, 13);
			this.label2.TabIndex = 29;
			this.label2.Text = "Waiting for response from vendor.example...";
			// 
			// mProgress
			// 
			this.mProgress.Location = new System.Drawing.Point(3, 36);
			this.mProgress.Name = "mProgress";
			this.mProgress.Size = new System.Drawing.Size(236, 18);
			this.mProgress.TabIndex = 28;
			// 
			// mStatusPanel
			// 
			this.mStatusPanel.Controls.Add(this.label3);
			this.mStatusPanel.Controls.Add(this.mStatus);
			this.mStatusPanel.Location = new System.Drawing.Point(15, 67);
			this.mStatusPanel.Name = "mStatusPanel";
			this.mStatusPanel.Size = new System.Drawing.Size(404, 75);
			this.mStatusPanel.TabIndex = 1;
			// 
			// mStatus
			// 
			this.mStatus.AutoSize = true;
			this.mStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.mStatus.Location = new System.Drawing.Point(7, 6);
			this.mStatus.Name = "mStatus";
			this.mStatus.Size = new System.Drawing.Size(0, 16);
			this.mStatus.TabIndex = 0;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(7, 36);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(394, 39);
			this.label3.TabIndex = 1;
			this.label3.Text = "You may request a session immedietly by pressing the 'Request' button.";
			// 
			// SessionRequestDialog
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(431, 199);
			this.Controls.Add(this.mRequest);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mCancel);
			this.Controls.Add(this.mStatusPanel);
			this.Controls.Add(this.mRequestPanel);
			this.Name = "SessionRequestDialog";
			this.Text = "Requesting Session";
			this.mRequestPanel.ResumeLayout(false);
			this.mRequestPanel.PerformLayout();
			this.mStatusPanel.ResumeLayout(false);
			this.mStatusPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Button mCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button mRequest;
		private System.Windows.Forms.Panel mRequestPanel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ProgressBar mProgress;
		private System.Windows.Forms.Panel mStatusPanel;
		private System.Windows.Forms.Label mStatus;
		private System.Windows.Forms.Label label3;
	}
}
