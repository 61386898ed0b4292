/*
 * Front page of the license wizard, offering four radio choices: enter a key, purchase a key,
 * start a trial or use free review mode. OnUpdateUI enables the choices from the controller's
 * trial days and the wizard's LicenseOK flag, fills the limitations text, and sets the next page
 * or finish action for whichever choice is checked. When moving forward with the purchase choice,
 * OnValidateInput runs a PurchaseLicenseDialog modally and stores its result in the root property
 * bag under "LicenseKey". A cancelled purchase cancels the step.
 */
using System;
using System.Windows.Forms;
using TELTATRO.AppKit;

namespace TELTATRO.LicensingKit
{
    public class EnterLicenseContributorFrontPageDialogPage : Dialog
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label mRemainingDays;
        private RadioButton mLicense;
        private RadioButton mPurchase;
        private RadioButton mTry;
        private Label mLimitations;
        private RadioButton mFreeReview;
        /// <summary>
        /// The cast throws InvalidCastException if the page sits in a wizard of another type.
        /// </summary>
        public EnterLicenseWizardDialog EnterLicenseWizardDialog
        {
            get
            {
                return (EnterLicenseWizardDialog)WizardDialog;
            }
        }
        public EnterLicenseContributorFrontPageDialogPage()
        {
            InitializeComponent();
       }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();

            mLicense.Text = S.Get(11,
                "I have a license key");
            mPurchase.Text = S.Get(12, "I want to purchase a license key");
            mTry.Text = S.Get(13, "I want to try out the software");
            mFreeReview.Text = S.Get(163, "I want to use the free review mode");
            this.Text = S.Get(15, "Start");
        }

        protected override bool OnControlClicked(Control c)
        {
            return base.OnControlClicked(c);
        }

        protected override void OnDialogActivated(EventArgs e)
        {
            base.OnDialogActivated(e);

            if (!PreviewMode)
            {
                WizardDialog.WizardSubheading = S.Get(7, "Welcome");
                WizardDialog.MakeCancelButtonCancelButton();
            }

            // Each activation clears the days text; OnUpdateUI refills it only when the trial
            // choice is checked.
            mLicense.Select();
            mRemainingDays.Text = "";
        }
        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);
        }

        protected override void OnDialogVisible(EventArgs e)
        {
            base.OnDialogVisible(e);
        }

        protected override void OnSelectedIndexChanged(Control c)
        {
            base.OnSelectedIndexChanged(c);
        }

        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);

            // Both the page's and the wizard's preview modes stop all updates, so previews leave
            // the controls untouched.
            if (PreviewMode)
            {
                return;
            }

            EnterLicenseWizardDialog dlg = this.EnterLicenseWizardDialog;

            if (dlg.PreviewMode)
            {
                return;
            }

            // isQuest marks an expired trial. For example, TrialDaysLeft of 0 with LicenseOK false
            // disables Try and Purchase but leaves Free Review enabled.
            bool isQuest = false;
            if (dlg.LicenseController.TrialDaysLeft < 1)
            {
                isQuest = true;
            }

            mTry.Enabled = !isQuest && !dlg.LicenseOK;
            mPurchase.Enabled = !isQuest && !dlg.LicenseOK;
            // A valid license disables every choice except entering a key.
            mFreeReview.Enabled = !dlg.LicenseOK;
            
            // Holds either the trial-ended message or the controller's trial limitations; the free
            // review branch below may replace it.
            if (this.EnterLicenseWizardDialog.LicenseController != null)
            {
                if (this.EnterLicenseWizardDialog.LicenseController.TrialDaysLeft < 1)
                {
                    mLimitations.Text = S.Get(8, "Your trial period has ended.");
                }
                else
                {
                    mLimitations.Text = 
                        this.EnterLicenseWizardDialog.LicenseController.TrialLimitations;
                }
            }

            // The key and purchase choices both lead to the "Start" page with no finish action.
            // They show the limitations and days labels only after the trial has expired.
            if (mLicense.Checked)
            {
                WizardDialog.SetNextPage("Start");
                WizardDialog.FinishAction = null;
                mLimitations.Visible = isQuest;
                mRemainingDays.Visible = isQuest;
            }
            else if (mPurchase.Checked)
            {
                WizardDialog.SetNextPage("Start");
                WizardDialog.FinishAction = null;
                mLimitations.Visible = isQuest;
                mRemainingDays.Visible = isQuest;
            }
            else if (mTry.Checked)
            {
                // The trial choice ends the wizard with the "try" finish action instead of a next
                // page. With 12 days left the label reads "12 days left".
                WizardDialog.SetNextPage(null);
                WizardDialog.FinishAction = "try";
                mRemainingDays.Text = string.Format(S.Get(9, "{0} days left"), 
                    dlg.LicenseController.TrialDaysLeft);
                mLimitations.Visible = true;
                mRemainingDays.Visible = true;
            }
            else if (mFreeReview.Checked)
            {
                // Free review replaces the limitations text set above with FreeReviewLimitations
                // and hides the days label.
                WizardDialog.SetNextPage(null);
                WizardDialog.FinishAction = "freereview";
                if (this.EnterLicenseWizardDialog.LicenseController != null)
                {
                    mLimitations.Text = 
                        this.EnterLicenseWizardDialog.LicenseController.FreeReviewLimitations;
                }

                mLimitations.Visible = true;
                mRemainingDays.Visible = false;
            }
        }

        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            // Going back skips the purchase dialog.
            if (WizardDialog.IsGoingBack)
            {
                base.OnValidateInput(e);
                return;
            }

            if (mPurchase.Checked)
            {
                // The using block disposes the purchase dialog whether it returns OK or not.
                using (PurchaseLicenseDialog dlg = new PurchaseLicenseDialog())
                {
                    dlg.LicenseController = EnterLicenseWizardDialog.LicenseController;
                    dlg.PropertyBag = RootDialog.PropertyBag;
                    if (dlg.Run(this) == DialogResult.OK)
                    {
                        // A later page can read the purchased key from the shared root property
                        // bag under "LicenseKey".
                        RootDialog.PropertyBag["LicenseKey"] = dlg.License;
                    }
                    else
                    {
                        // Any result other than OK keeps the wizard on this page.
                        e.Cancel = true;
                        return;
                    }
                }
            }

            base.OnValidateInput(e);
        }
        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && ( components != null ))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.mRemainingDays = new System.Windows.Forms.Label();
            this.mLicense = new System.Windows.Forms.RadioButton();
            this.mPurchase = new System.Windows.Forms.RadioButton();
            this.mTry = new System.Windows.Forms.RadioButton();
            this.mLimitations = new System.Windows.Forms.Label();
            this.mFreeReview = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point( 12, 19 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 0, 13 );
            this.label1.TabIndex = 23;
            // 
            // mRemainingDays
            // 
            this.mRemainingDays.AutoSize = true;
            this.mRemainingDays.Location = new System.Drawing.Point( 39, 108 );
            this.mRemainingDays.Name = "mRemainingDays";
            this.mRemainingDays.Size = new System.Drawing.Size( 22, 13 );
            this.mRemainingDays.TabIndex = 25;
            this.mRemainingDays.Text = "";
            // 
            // mLicense
            // 
            this.mLicense.AutoSize = true;
            this.mLicense.Checked = true;
            this.mLicense.Location = new System.Drawing.Point( 19, 19 );
            this.mLicense.Name = "mLicense";
            this.mLicense.Size = new System.Drawing.Size( 120, 17 );
            this.mLicense.TabIndex = 26;
            this.mLicense.TabStop = true;
            this.mLicense.Text = "I have a license key";
            this.mLicense.UseVisualStyleBackColor = true;
            // 
            // mPurchase
            // 
            this.mPurchase.AutoSize = true;
            this.mPurchase.Location = new System.Drawing.Point( 19, 42 );
            this.mPurchase.Name = "mPurchase";
            this.mPurchase.Size = new System.Drawing.Size( 178, 17 );
            this.mPurchase.TabIndex = 27;
            this.mPurchase.Text = "I want to purchase a license key";
            this.mPurchase.UseVisualStyleBackColor = true;
            // 
            // mTry
            // 
            this.mTry.AutoSize = true;
            this.mTry.Location = new System.Drawing.Point( 19, 65 );
            this.mTry.Name = "mTry";
            this.mTry.Size = new System.Drawing.Size( 159, 17 );
            this.mTry.TabIndex = 28;
            this.mTry.Text = "I want to try out the software";
            this.mTry.UseVisualStyleBackColor = true;
            // 
            // mLimitations
            // 
            this.mLimitations.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.mLimitations.Location = new System.Drawing.Point( 39, 136 );
            this.mLimitations.Name = "mLimitations";
            this.mLimitations.Size = new System.Drawing.Size( 612, 111 );
            this.mLimitations.TabIndex = 29;
            this.mLimitations.Text = "";
            // 
            // mFreeReview
            // 
            this.mFreeReview.AutoSize = true;
            this.mFreeReview.Location = new System.Drawing.Point( 19, 88 );
            this.mFreeReview.Name = "mTryEval";
            this.mFreeReview.Size = new System.Drawing.Size( 149, 17 );
            this.mFreeReview.TabIndex = 30;
            this.mFreeReview.Text = "I want to use the free review mode";
            this.mFreeReview.UseVisualStyleBackColor = true;
            // 
            // EnterLicenseFrontPageDialogPage
            // 
            this.ClientSize = new System.Drawing.Size( 663, 265 );
            this.Controls.Add( this.mFreeReview );
            this.Controls.Add( this.mLimitations );
            this.Controls.Add( this.mTry );
            this.Controls.Add( this.mPurchase );
            this.Controls.Add( this.mLicense );
            this.Controls.Add( this.mRemainingDays );
            this.Controls.Add( this.label1 );
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size( 671, 250 );
            this.Name = "EnterLicenseFrontPageDialogPage";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Start";
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion

    }
}
