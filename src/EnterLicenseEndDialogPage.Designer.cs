using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace TELTATRO.LicensingKit
{
	partial class EnterLicenseEndDialogPage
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
			this.mLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mLabel
			// 
			this.mLabel.AutoSize = true;
			this.mLabel.Location = new System.Drawing.Point(24, 25);
			this.mLabel.Name = "mLabel";
			this.mLabel.Size = new System.Drawing.Size(28, 13);
			this.mLabel.TabIndex = 24;
			this.mLabel.Text = "";
			// 
			// EnterLicenseEndDialogPage
			// 
			this.ClientSize = new System.Drawing.Size(485, 172);
			this.Controls.Add(this.mLabel);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(434, 176);
			this.Name = "EnterLicenseEndDialogPage";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Start";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Label mLabel;
	}
}
