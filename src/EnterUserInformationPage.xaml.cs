/*
 * Wizard page that collects a first name, last name and email, and leads to "SelectMethod". Values
 * move between the text boxes and the bag entries "FirstName", "LastName" and "EmailAddress". They
 * are trimmed on save and default to empty on load. ValidateInput lets navigation go on only when
 * all three are filled and the email passes EmailAddressValidator.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Interaction logic for EnterUserInformationPage.xaml
	/// </summary>
	public partial class EnterUserInformationPage: WizardPageControl
	{
		#region Properties
		public override string NextPage
		{
			get { return "SelectMethod"; }
		}
		#endregion

		#region Construction and Destruction
		public EnterUserInformationPage()
		{
			InitializeComponent();
		}
		#endregion

		#region WizardPageControl Members
		public override bool IsNextEnabled()
		{
			return true;
		}

		public override void LoadContentBag()
		{
			// The casts assume any stored value is a string; a missing entry gives an empty box.
			String firstName	= (String)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("FirstName"),		String.Empty);
			String lastName	= (String)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("LastName"),			String.Empty);
			String email		= (String)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("EmailAddress"),	String.Empty);

			mFirstname.Text = firstName;
			mLastname.Text	= lastName;
			mEmail.Text		= email;
		}

		public override void SaveContentBag()
		{
			// Saving trims the same way validation does, so the stored values match what was
			// checked.
			WizardDialog.Bag["FirstName"]		= mFirstname.Text.Trim();
			WizardDialog.Bag["LastName"]		= mLastname.Text.Trim();
			WizardDialog.Bag["EmailAddress"]	= mEmail.Text.Trim();
		}

		public override bool ValidateInput()
		{
			// Each field is trimmed before testing, so whitespace alone counts as empty; the first
			// failing field shows its message and ends the checks.
			if(String.IsNullOrEmpty(mFirstname.Text.Trim()))
			{
				MessageBox.Show(S.Get(245, "Enter your first name."),
					S.Get(246, "Required Entry"), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			if(String.IsNullOrEmpty(mLastname.Text.Trim()))
			{
				MessageBox.Show(S.Get(247, "Enter your last name."),
					S.Get(246, "Required Entry"), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			String email = mEmail.Text.Trim();

			if(String.IsNullOrEmpty(email))
			{
				MessageBox.Show(S.Get(248, "Enter your email address."),
					S.Get(246, "Required Entry"), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			// The validator only sees a non-empty address, so a failure here means the address
			// itself was rejected; the message quotes the trimmed address back.
			EmailAddressValidator emailValidator = new EmailAddressValidator(S.Get(38, "Email Address"), false);

			if(emailValidator.TryValidate(email) == false)
			{
				MessageBox.Show(String.Format(S.Get(249, "The entered email address contains invalid characters: \"{0}\""), email),
					S.Get(250, "Invalid Email Address"), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			return true;
		}
		#endregion

		#region Event Handlers
		private void WizardPageControl_Initialized(object sender, EventArgs e)
		{
			mEnterInformationText.Content	= S.Get(251, "Enter your information (all items are required)");
			mFirstnameText.Content			= S.Get(252, "First name:");
			mLastnameText.Content			= S.Get(253, "Last name:");
			mEmailText.Content				= S.Get(32,  "Email:");
		}
		private void WizardPageControl_Loaded(object sender, RoutedEventArgs e)
		{
		}
		#endregion

	}
}
