/*
 * A wizard page for activating by phone. When it is shown, it fills the read-only license code and
 * machine ID boxes, points Next at the "End" page and puts focus in the activation code box. When
 * the wizard moves forward, validation rejects an empty code or one that fails the offline check,
 * and cancels the move. A code that passes is written to the controller's data file together with
 * the dates and the wizard's bag. Only after that does the base validation run. Going back skips
 * every check and stores nothing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.ActivationCommonKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Activation over the phone: shows the license code and this machine's ID to read to customer
	/// care, and takes the activation code they give. The code is stored only after it verifies
	/// offline for this key, e-mail, product and version.
	/// </summary>
	public partial class EnterLicensePhoneDialogPage : Dialog
	{
		public EnterLicensePhoneDialogPage()
		{
			InitializeComponent();
		}

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();

			// The contact label is three localized lines joined with the platform newline. It gets
			// its text here because the designer leaves it with none.
			mContactLabel.Text			= String.Join(Environment.NewLine, new string[] {
											S.Get(212, "Or call Fabrikam Customer Care with the above information"),
											S.Get(213, "North America: 1-800-555-0100"),
											S.Get(214, "International: +1-555-555-0199") });
			mLicenseCodeLabel.Text		= S.Get(30, "License Code:");
			mMachineIDLabel.Text		= S.Get(221, "Machine ID:");
			mActivationCodeLabel.Text	= S.Get(164, "Activation Code:");
			Text						= S.Get(15, "Start");
		}

		/// <summary>
		/// This casts the owning wizard, so hosting this page in a wizard of another type makes the
		/// cast throw.
		/// </summary>
		protected EnterLicenseWizardDialog EnterLicenseWizardDialog
		{
			get { return (EnterLicenseWizardDialog) WizardDialog; }
		}

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);

			// In preview mode the wizard settings and the two read-only boxes are left untouched,
			// but the focus call below still runs.
			if ( !PreviewMode )
			{
				WizardDialog.WizardSubheading = S.Get(210, "Manual Activation Code");
				WizardDialog.FinishAction = null;
				WizardDialog.SetNextPage("End");
				WizardDialog.MakeCancelButtonCancelButton();

				// This is the same bag key that validation reads. The key shown is therefore the
				// one the entered code is checked against.
				mLicenseCode.Text = RootDialog.PropertyBag.GetString("LicenseKey");
				// This is the same static fingerprint that the offline check receives.
				mMachineID.Text = LicenseController.MachineFingerprint;
			}

			sync_ActivationCode.Select();
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			// Going back neither rejects nor keeps a half-typed code.
			if ( WizardDialog.IsGoingBack )
			{
				base.OnValidateInput(e);
				return;
			}

			// White space around a pasted code is dropped before the empty check. The trimmed text
			// is also what gets verified and stored.
			string code = sync_ActivationCode.Text.Trim();
			if ( string.IsNullOrEmpty(code) )
			{
				UA.Format(S.Get(209, "Please enter an activation code"));
				UA.ReportException();
				ShowValidationError(sync_ActivationCode);
				// Setting Cancel keeps the wizard on this page with the box marked.
				e.Cancel = true;
				return;
			}

			LicenseController controller = EnterLicenseWizardDialog.LicenseController;
			string key = RootDialog.PropertyBag.GetString("LicenseKey");
			string email = RootDialog.PropertyBag.GetString("EmailAddress");
			// Only the Major and Minor parts of the application version go into the check, so a
			// code is not tied to a build or revision number.
			Version version = TELTATRO.AppKit.Application.Shared.Version;

			// A code issued for another key, machine, product or version fails here and nothing
			// is stored.
			if ( !controller.VerifyActivationCodeOffline(code, key, LicenseController.MachineFingerprint, email,
						Branding.GetProductCodeForBrand(Branding.Name), version.Major, version.Minor) )
			{
				UA.Format(S.Get(71, "Please enter a valid activation code"));
				UA.ReportException();
				ShowValidationError(sync_ActivationCode);
				e.Cancel = true;
				return;
			}

			controller.DataFile.ActivationCodeXml = code;
			controller.LastActivation = DateTime.Now;
			// For an evaluation key, the count of online activation checks starts again from zero.
			if ( LicenseKey.IsEvaluationKey(key) )
				controller.DataFile.EvaluationOnlineActivationChecks = 0;
			controller.DataFile.ActivationDate = DateTime.Now;
			// The bag's values are copied into the data file only after the activation fields are
			// set.
			controller.DataFile.SetFromPropertyBag(RootDialog.PropertyBag);
			controller.UserRegistrationRegistry.Set(controller.CheckRegistration, false);

			// This is reached only when a code verified and was stored.
			base.OnValidateInput(e);
		}
	}
}
