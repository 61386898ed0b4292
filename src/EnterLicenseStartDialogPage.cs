/*
 * First entry page of the activation wizard, where the user types or pastes a license code.
 * Activation routes Next to "SelectMethod" and focuses the key box. The purchase button opens a
 * purchase dialog that shares the wizard's license controller and root property bag, and on OK
 * copies the returned license into the key box. Validation, skipped when going back, rejects a
 * code the controller cannot verify; otherwise it trims the box, saves the page into the accept
 * property bag and sets LicenseOK on the wizard.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;

namespace TELTATRO.LicensingKit
{
	public partial class EnterLicenseStartDialogPage : Dialog
	{
		#region Ctors, dtors, and Initializers

		public EnterLicenseStartDialogPage()
		{
			InitializeComponent();
		}

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();

			label4.Text									= S.Get(30, "License Code:");
			mPurchase.Text								= S.Get(73, "Purchase License...");
			Text										= S.Get(15, "Start");
			label2.Text									= S.Get(275, "If you do not have a license code, click the button below and purchase one directly from zenretra.com.");
			label1.Text									= S.Get(274, "Enter the license code or copy and paste it from the download notification email:");
		}
		#endregion

		#region Public methods
		#endregion

		#region Internal methods
		#endregion


		#region helper methods


		public EnterLicenseWizardDialog EnterLicenseWizardDialog
		{
			get { return (EnterLicenseWizardDialog) WizardDialog; }
		}
		#endregion

		protected override bool OnControlClicked(Control c)
		{
			if ( c == mPurchase )
			{
				// No purchase dialog in preview mode; returning true marks the click as handled so
				// the base class does not process it.
				if ( RootDialog.PreviewMode )
				{
					return true;
				}

				// The using block disposes the purchase dialog once its result and license have
				// been read.
				using ( PurchaseLicenseDialog licenseDialog = new PurchaseLicenseDialog() )
				{
					licenseDialog.LicenseController	= EnterLicenseWizardDialog.LicenseController;
					licenseDialog.PropertyBag		= RootDialog.PropertyBag;

					if ( licenseDialog.Run(this) == DialogResult.OK )
					{
						sync_LicenseKey.Text = licenseDialog.License;

						// Setting Text from code is followed by an explicit update for the key box
						// so the page reflects the new key.
						OnUpdateUI(sync_LicenseKey);
					}
				}

				return true;
			}

			return base.OnControlClicked(c);
		}

		#region DialogActivated

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);

			if ( !PreviewMode )
			{
				WizardDialog.WizardSubheading	= S.Get(68, "Enter license code");
				WizardDialog.SetNextPage("SelectMethod");

				WizardDialog.MakeCancelButtonCancelButton();
			}

			sync_LicenseKey.Select();
		}
		#endregion

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit (e);
		}

		protected override void OnDialogVisible(EventArgs e)
		{
			base.OnDialogVisible(e);
		}

		#region SelectedIndexChanged
		protected override void OnSelectedIndexChanged(Control c)
		{
			base.OnSelectedIndexChanged(c);
		}
		#endregion

		#region UpdateUI
		protected override void OnUpdateUI(Control c)
		{
			base.OnUpdateUI(c);
		}
		#endregion

		protected override void OnValidateInput(CancelEventArgs e)
		{
			// Going back needs no valid key, so only base validation runs and the text is left as
			// typed.
			if ( WizardDialog.IsGoingBack )
			{
				base.OnValidateInput(e);
				return;
			}

			// Trimmed before verification, so a pasted key with leading or trailing spaces still
			// passes.
			string code = GetControlString(sync_LicenseKey).Trim();

			if ( !EnterLicenseWizardDialog.LicenseController.VerifyUserKey(code) )
			{
				UA.Format(S.Get(69, "Please enter a valid license key"));
				UA.ReportException();
				ShowValidationError(sync_LicenseKey);
				// Cancel is what the wizard's OnValidatePageInput checks before saving anything
				// from this page.
				e.Cancel = true;
				return;
			}

			// make sure that there are no accidentally copied spaces in it.
			sync_LicenseKey.Text = sync_LicenseKey.Text.Trim();

			// The box was trimmed just above, so the saved value is the same text that was
			// verified.
			SaveToPropertyBag(RootDialog.AcceptPropertyBag);

			EnterLicenseWizardDialog.LicenseOK = true;
			base.OnValidateInput(e);
		}
	}
}
