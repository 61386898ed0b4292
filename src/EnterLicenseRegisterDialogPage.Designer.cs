namespace TELTATRO.LicensingKit
{
    partial class EnterLicenseRegisterDialogPage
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
            this.label1 = new System.Windows.Forms.Label();
            this.mProgress = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(600, 58);
            this.label1.TabIndex = 25;
            this.label1.Text = "Attempting to activate your product. Please wait while we contact TorbeTra Software" +
                ".";
            // 
            // mProgress
            // 
            this.mProgress.Location = new System.Drawing.Point(12, 88);
            this.mProgress.Name = "mProgress";
            this.mProgress.Size = new System.Drawing.Size(236, 18);
            this.mProgress.TabIndex = 26;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(240, 13);
            this.label2.TabIndex = 27;
            this.label2.Text = "Waiting for response from vendor.example...";
            // 
            // EnterLicenseRegisterDialogPage
            // 
            this.ClientSize = new System.Drawing.Size(622, 245);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.mProgress);
            this.Controls.Add(this.label1);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(630, 279);
            this.Name = "EnterLicenseRegisterDialogPage";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Start";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar mProgress;
        public override System.Windows.Forms.ProgressBar ProgressBar
        {
            get { return mProgress; }
        }
        private System.Windows.Forms.Label label2;
    }
}
