/*
 * A wizard page that collects the user's details for registration. It loads its boxes from the
 * root dialog's accept bag, sets Next to the "Register" page and focuses the first-name box.
 * Moving forward requires an e-mail address, a first name and a last name, and the address must be
 * well formed. Going back skips all checks.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TELTATRO.AppKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Collects the user's details for registration. The values are bound by name to the keys that
	/// the register wizard loads from the registry and that the register page sends.
	/// </summary>
	public partial class RegisterUserInfoDialogPage : Dialog
	{
		public RegisterUserInfoDialogPage()
		{
			InitializeComponent();
		}

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();
			mFirstNameLabel.Text		= S.Get(42, "First Name:");
			mMiddleInitialLabel.Text	= S.Get(412, "Middle Initial:");
			mLastNameLabel.Text			= S.Get(51, "Last Name:");
			mEmailAddressLabel.Text		= S.Get(32, "Email:");
			mAddress1Label.Text			= S.Get(240, "Address:");
			mCityLabel.Text				= S.Get(413, "City:");
			mStateLabel.Text			= S.Get(414, "State:");
			mZipCodeLabel.Text			= S.Get(415, "Zip Code:");
			mCountryLabel.Text			= S.Get(416, "Country:");
			mCompanyLabel.Text			= S.Get(417, "Company:");
			mPhoneLabel.Text			= S.Get(418, "Phone:");
			this.Text					= S.Get(15, "Start");
		}

		protected override void OnDialogActivated(EventArgs e)
		{
			// The boxes are loaded before the base activation runs, so they already hold the bag's
			// values when the base class handles the event.
			LoadFromPropertyBag(RootDialog.AcceptPropertyBag);
			base.OnDialogActivated(e);

			if (!PreviewMode)
			{
				// The designer makes bold only the first name, last name and e-mail labels, which
				// are the fields this subheading calls required.
				WizardDialog.WizardSubheading = S.Get(37, "Enter your information. (Items in bold are required)");
				WizardDialog.FinishAction = null;
				WizardDialog.SetNextPage("Register");
				WizardDialog.MakeCancelButtonCancelButton();
			}

			sync_FirstName.Select();
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			if (WizardDialog.IsGoingBack)
			{
				base.OnValidateInput(e);
				return;
			}

			// The || chain stops at the first failure, so each attempt reports one problem. E-mail
			// emptiness is checked first, then the two names, and the address format only once all
			// three are filled. With only the last name empty, for example, the message is about
			// the Last Name.
			if (!this.ValidateNonEmpty(this.sync_EmailAddress, S.Get(38, "Email Address")) ||
				!this.ValidateNonEmpty(this.sync_FirstName, S.Get(39, "First Name")) ||
				!this.ValidateNonEmpty(this.sync_LastName, S.Get(40, "Last Name")) ||
				!this.ValidateEmailAddress(this.sync_EmailAddress, false, S.Get(38, "Email Address"), false))
			{
				e.Cancel = true;
				return;
			}

			base.OnValidateInput(e);
		}
	}
}
