namespace TELTATRO.LicensingKit
{
    partial class EnterLicenseFrontPageDialogPage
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
            this.mRemainingDays = new System.Windows.Forms.Label();
            this.mLicense = new System.Windows.Forms.RadioButton();
            this.mPurchase = new System.Windows.Forms.RadioButton();
            this.mTry = new System.Windows.Forms.RadioButton();
            this.mLimitations = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 23;
            // 
            // mRemainingDays
            // 
            this.mRemainingDays.AutoSize = true;
            this.mRemainingDays.Location = new System.Drawing.Point(36, 85);
            this.mRemainingDays.Name = "mRemainingDays";
            this.mRemainingDays.Size = new System.Drawing.Size(22, 13);
            this.mRemainingDays.TabIndex = 25;
            this.mRemainingDays.Text = "";
            // 
            // mLicense
            // 
            this.mLicense.AutoSize = true;
            this.mLicense.Checked = true;
            this.mLicense.Location = new System.Drawing.Point(19, 19);
            this.mLicense.Name = "mLicense";
            this.mLicense.Size = new System.Drawing.Size(120, 17);
            this.mLicense.TabIndex = 26;
            this.mLicense.TabStop = true;
            this.mLicense.Text = "I have a license key";
            this.mLicense.UseVisualStyleBackColor = true;
            // 
            // mPurchase
            // 
            this.mPurchase.AutoSize = true;
            this.mPurchase.Location = new System.Drawing.Point(19, 42);
            this.mPurchase.Name = "mPurchase";
            this.mPurchase.Size = new System.Drawing.Size(178, 17);
            this.mPurchase.TabIndex = 27;
            this.mPurchase.Text = "I want to purchase a license key";
            this.mPurchase.UseVisualStyleBackColor = true;
            // 
            // mTry
            // 
            this.mTry.AutoSize = true;
            this.mTry.Location = new System.Drawing.Point(19, 65);
            this.mTry.Name = "mTry";
            this.mTry.Size = new System.Drawing.Size(159, 17);
            this.mTry.TabIndex = 28;
            this.mTry.Text = "I want to try out the software";
            this.mTry.UseVisualStyleBackColor = true;
            // 
            // mLimitations
            // 
            this.mLimitations.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mLimitations.Location = new System.Drawing.Point(39, 114);
            this.mLimitations.Name = "mLimitations";
            this.mLimitations.Size = new System.Drawing.Size(612, 84);
            this.mLimitations.TabIndex = 29;
            this.mLimitations.Text = "";
            // 
            // EnterLicenseFrontPageDialogPage
            // 
            this.ClientSize = new System.Drawing.Size(663, 216);
            this.Controls.Add(this.mLimitations);
            this.Controls.Add(this.mTry);
            this.Controls.Add(this.mPurchase);
            this.Controls.Add(this.mLicense);
            this.Controls.Add(this.mRemainingDays);
            this.Controls.Add(this.label1);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(671, 250);
            this.Name = "EnterLicenseFrontPageDialogPage";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Start";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label mRemainingDays;
        private System.Windows.Forms.RadioButton mLicense;
        private System.Windows.Forms.RadioButton mPurchase;
        private System.Windows.Forms.RadioButton mTry;
        private System.Windows.Forms.Label mLimitations;
    }
}
