namespace TELTATRO.LicensingKit
{
    partial class PurchaseLicenseDialog
    {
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mMessage = new System.Windows.Forms.Label();
            this.mBrowser = new TELTATRO.AppKit.WebBrowserEx();
            this.SuspendLayout();
            // 
            // mMessage
            // 
            this.mMessage.AutoSize = true;
            this.mMessage.Location = new System.Drawing.Point(12, 19);
            this.mMessage.Name = "mMessage";
            this.mMessage.Size = new System.Drawing.Size(294, 13);
            this.mMessage.TabIndex = 23;
            this.mMessage.Text = "You are now connected to the TorbeTra ecommerce website:";
            // 
            // mBrowser
            // 
            this.mBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mBrowser.Location = new System.Drawing.Point(15, 50);
            this.mBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.mBrowser.Name = "mBrowser";
            this.mBrowser.Size = new System.Drawing.Size(805, 475);
            this.mBrowser.TabIndex = 24;
            // 
            // PurchaseLicenseDialog
            // 
            this.ClientSize = new System.Drawing.Size(834, 539);
            this.Controls.Add(this.mBrowser);
            this.Controls.Add(this.mMessage);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(434, 176);
            this.Name = "PurchaseLicenseDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Purchase License";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label mMessage;
        private TELTATRO.AppKit.WebBrowserEx mBrowser;
    }
}
