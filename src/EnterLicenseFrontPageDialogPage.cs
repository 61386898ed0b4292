/*
 * Implements the wizard's first page, where the user chooses between entering a license key,
 * buying one, or trying the software. On activation it sets the heading and fills the trial text
 * from the wizard's license controller. OnUpdateUI then enables the choices and routes the wizard
 * from whichever radio button is checked. When moving forward with purchase chosen,
 * OnValidateInput runs the purchase dialog and stores the returned key in the root property bag
 * under LicenseKey.
 */
using System;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.ActivationCommonKit;

namespace TELTATRO.LicensingKit
{
    public partial class EnterLicenseFrontPageDialogPage : Dialog
    {
        /// <summary>
        /// Casts the host wizard to its concrete type; an explicit cast throws InvalidCastException
        /// if the page is hosted by any other wizard type.
        /// </summary>
        public EnterLicenseWizardDialog EnterLicenseWizardDialog
        {
            get { return (EnterLicenseWizardDialog)WizardDialog; }
        }

        public EnterLicenseFrontPageDialogPage()
        {
            InitializeComponent();
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            mLicense.Text = S.Get(11 ,"I have a license key");
            mPurchase.Text = S.Get(12 ,"I want to purchase a license key");
            mTry.Text = S.Get(13 ,"I want to try out the software");
            this.Text = S.Get(15 ,"Start");

            mLimitations.Text = "label2";
            mRemainingDays.Text = "xxx";
        }

        protected override bool OnControlClicked (Control c)
        {
            return base.OnControlClicked (c);
        }
        protected override void OnDialogActivated (EventArgs e)
        {
            base.OnDialogActivated (e);
            // Preview mode skips every wizard and license-controller access in this method.
            if (!this.PreviewMode)
            {
                WizardDialog.WizardSubheading = S.Get(7, "Welcome");

                WizardDialog.MakeCancelButtonCancelButton();

            }

            mLicense.Select();
            mRemainingDays.Text = "";
            
            if (!this.PreviewMode)
            {
                if (this.EnterLicenseWizardDialog.LicenseController != null)
                {
                    // Zero or fewer days counts as ended. For example, TrialDaysLeft 0 shows the
                    // ended message, while 3 shows the controller's limitation text instead.
                    if (this.EnterLicenseWizardDialog.LicenseController.TrialDaysLeft < 1)
                    {
                        String message = String.Format(S.Get(8 ,"Your trial period has ended."));
                        mLimitations.Text = message;
                    }
                    else
                    {
                        mLimitations.Text = this.EnterLicenseWizardDialog.LicenseController.TrialLimitations;
                    }
                }

            }
        }
        protected override void OnDialogInit (EventArgs e)
        {
            base.OnDialogInit (e);
        }

        protected override void OnDialogVisible (EventArgs e)
        {
            base.OnDialogVisible (e);
        }
        protected override void OnSelectedIndexChanged (Control c)
        {
            base.OnSelectedIndexChanged (c);
        }
        protected override void OnUpdateUI (Control c)
        {
            base.OnUpdateUI (c);
            // Both the page and its wizard must be out of preview mode before the license
            // controller is read.
            if (this.PreviewMode)
                return;
            var w = this.EnterLicenseWizardDialog;
            if (w.PreviewMode)
                return;

            bool trialEnded = w.LicenseController.TrialDaysLeft < 1;

            // An ended trial or an already valid license disables both trying and purchasing,
            // leaving only the key option. For example, TrialDaysLeft 0 with LicenseOK false still
            // disables both.
            mTry.Enabled = !trialEnded && !w.LicenseOK;
            mPurchase.Enabled = !trialEnded && !w.LicenseOK;
            
            // The key and purchase choices both continue to the page named Start with no finish
            // action, and show the trial text only after the trial has ended.
            if (mLicense.Checked)
            {
                WizardDialog.SetNextPage("Start");
                WizardDialog.FinishAction = null;

                mLimitations.Visible = trialEnded;
                mRemainingDays.Visible = trialEnded;
            }
            else if (mPurchase.Checked)
            {
                WizardDialog.SetNextPage("Start");
                WizardDialog.FinishAction = null;

                mLimitations.Visible = trialEnded;
                mRemainingDays.Visible = trialEnded;
            }
            else if (mTry.Checked)
            {
                // Trying has no next page; instead the wizard gets the "try" finish action and a
                // days-left line, e.g. "12 days left" for TrialDaysLeft 12.
                WizardDialog.SetNextPage(null);
                WizardDialog.FinishAction = "try";

                mLimitations.Visible = true;
                mRemainingDays.Visible = true;

                mRemainingDays.Text = String.Format(S.Get(9 ,"{0} days left"),w.LicenseController.TrialDaysLeft);
            }


        }
        protected override void OnValidateInput (System.ComponentModel.CancelEventArgs e)
        {
	        // Going back needs no validation, so the purchase dialog never opens on Back.
	        if (WizardDialog.IsGoingBack)
	        {
		        base.OnValidateInput (e);
		        return;
	        }
	        if (mPurchase.Checked)
	        {
		        // Runs the purchase dialog modally and disposes it afterwards; it is given this
		        // wizard's license controller and the root property bag.
		        using (PurchaseLicenseDialog d = new PurchaseLicenseDialog())
		        {
			        d.LicenseController = this.EnterLicenseWizardDialog.LicenseController;

			        d.PropertyBag = RootDialog.PropertyBag;

			        if (d.Run(this) == DialogResult.OK)
			        {
				        RootDialog.PropertyBag["LicenseKey"] = d.License;
			        }
			        else
			        {
				        // Any result other than OK cancels the step, which keeps the user on this
				        // page and leaves LicenseKey unchanged.
				        e.Cancel = true;
				        return;
			        }
		        }
	        }

	        // all good
	        base.OnValidateInput (e);
        }
    }
}
