/*
 * Four-page registration wizard (Start, UserInfo, Register, End) bound to a LicenseController.
 * OnDialogInit fills a property bag from the controller's registry. Each page saves into that same
 * bag when validated, and the whole bag is written back with Set, so entered values are stored
 * page by page. The accept button jumps straight to End. Cancelling while the product is
 * unregistered asks for confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LicensingKit
{
	public class RegisterUserWizardDialog : WizardDialog
	{
        /// <summary>
        /// Must be set before the dialog initializes. OnDialogInit, OnValidatePageInput and
        /// OnCancelDialog all dereference it.
        /// </summary>
        protected LicenseController mLicenseController;
        public LicenseController LicenseController
        {
            get { return mLicenseController; }
            set { mLicenseController = value; }
        }
        
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The page keys given to AddPage are the names used by SetNextPage and SelectPage: the
        /// Start page names UserInfo, and OnControlClicked selects End. PropertyBag and
        /// AcceptPropertyBag are one instance, so pages save into the bag OnDialogInit prefilled.
        /// </summary>
        public RegisterUserWizardDialog()
        {
            ShowCheckBox.Visible = false;

            AddPage(new RegisterUserStartDialogPage(), "Start");
            AddPage(new RegisterUserInfoDialogPage(), "UserInfo");
            AddPage(new RegisterUserRegisterDialogPage(), "Register");
            AddPage(new RegisterUserEndDialogPage(), "End");

            Url url = new Url("resources:Images/EnterLicenseWizardIcon.ico");
            WizardIcon = ExternalImageManager.Shared.GetImage(url, false, false);
            WizardHeading = String.Format(S.Get(87, "Please register your copy of {0}"), TELTATRO.AppKit.Application.Shared.Title);
            WizardSubheading = "";
            FinishAction = null;

            this.Text = S.Get(76, "Register Program");

            PropertyBag = new PropertyBag(DialogPropertyPath.Delimiter);
            AcceptPropertyBag = PropertyBag;
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            this.Text = S.Get(117, "RegisterUserWizardDialog");
        }

        /// <summary>
        /// Runs only when base validation left e.Cancel false. The page writes its fields into the
        /// shared bag, then every field in the bag is stored in the registry, not just this page's.
        /// </summary>
        public override void OnValidatePageInput(Dialog sender, CancelEventArgs e)
        {
            base.OnValidatePageInput (sender, e);

			if (e.Cancel)
                return;

            sender.SaveToPropertyBag(AcceptPropertyBag);

			Dictionary<string, string> values = new Dictionary<string, string>();
			values ["EmailAddress"] = LicenseController.RegistryEmailAddress;
			values ["FirstName"] = LicenseController.RegistryFirstName;
			values ["LastName"] = LicenseController.RegistryLastName;

			LicenseController.UserRegistrationRegistry.Set(AcceptPropertyBag);
        }

        /// <summary>
        /// For the accept button it clears the back history, sets no next page and no finish
        /// action, shows End, and returns true so the base class does not process the click. All
        /// other controls go to the base handler.
        /// </summary>
        protected override bool OnControlClicked(Control c)
        {
            if (c == AcceptButton) 
            {
                ClearPageHistory();
                SetNextPage(null);
                FinishAction = null;
                SelectPage("End");
                OnUpdateUI(null);
                return true;
            }
            return base.OnControlClicked(c);
        }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit (e);

            this.Text = String.Format(S.Get(77, "Register {0}"), GlobalVariables.ProgramTitle); 

			// First try and get the user's email address, then try to get what is stored under EmailAddress
			// this is to cover the case where the new keynames aren't in use yet
			string emailAddress = LicenseController.UserRegistrationRegistry.GetString(LicenseController.RegistryEmailAddress, null);
			// If neither name has a value, the field starts as an empty string.
			if (emailAddress == null)
				emailAddress = LicenseController.UserRegistrationRegistry.GetString("EmailAddress", string.Empty);

			string firstName = LicenseController.UserRegistrationRegistry.GetString(LicenseController.RegistryFirstName, null);
			if (firstName == null)
				firstName = LicenseController.UserRegistrationRegistry.GetString("FirstName", string.Empty);

			string lastName = LicenseController.UserRegistrationRegistry.GetString(LicenseController.RegistryLastName, null);
			if (lastName == null)
				lastName = LicenseController.UserRegistrationRegistry.GetString("LastName", string.Empty);


			// The bag uses the fixed key names, so the Set in OnValidatePageInput writes under
			// those, not under the Registry property names.
			PropertyBag["EmailAddress"] = emailAddress;
			PropertyBag["FirstName"] = firstName;
			PropertyBag["LastName"] = lastName;

			// The remaining fields each have a single registry name; a missing value becomes an
			// empty string.
			PropertyBag["MiddleInitial"] = LicenseController.UserRegistrationRegistry.GetString("MiddleInitial", string.Empty);
			PropertyBag["Address1"] = LicenseController.UserRegistrationRegistry.GetString("Address1", string.Empty);
			PropertyBag["Address2"] = LicenseController.UserRegistrationRegistry.GetString("Address2", string.Empty);
			PropertyBag["City"] = LicenseController.UserRegistrationRegistry.GetString("City", string.Empty);
			PropertyBag["State"] = LicenseController.UserRegistrationRegistry.GetString("State", string.Empty);
			PropertyBag["ZipCode"] = LicenseController.UserRegistrationRegistry.GetString("ZipCode", string.Empty);
			PropertyBag["Country"] = LicenseController.UserRegistrationRegistry.GetString("Country", string.Empty);
			PropertyBag["Company"] = LicenseController.UserRegistrationRegistry.GetString("Company", string.Empty);
			PropertyBag["Phone"] = LicenseController.UserRegistrationRegistry.GetString("Phone", string.Empty);
		}

		/// <summary>
		/// The question is asked only for an unregistered product. Answering No sets e.Cancel and
		/// keeps the wizard open; otherwise the base cancel logic runs.
		/// </summary>
		protected override void OnCancelDialog(CancelEventArgs e)
		{
			if (!mLicenseController.IsRegistered)
			{
				if (!UA.ConfirmYesNo(S.Get(118, "Are you sure you want to cancel the product registration?")))
				{
					e.Cancel = true;
					return;
				}
			}

			base.OnCancelDialog (e);
		}

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "RegisterUserWizardDialog";
		}
		#endregion
	}
}
