/*
 * Wizard page where the user picks Internet or phone activation, and which routes the wizard to
 * the matching next page. Activation sets the subheading, clears the next page and, for a
 * trial-extender key, forces the web option and disables phone. OnUpdateUI compares the group's
 * selection with "web" and "phone", the Tag values of the two radio buttons, and sets the next
 * page and info text. A web choice goes to "Proxy" or "Register" for evaluation and trial-extender
 * keys, depending on the proxy box, and to "UserInfo" for other keys; phone goes to "Phone".
 * Validation fills placeholder user details into the root property bag for evaluation keys on the
 * web route.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;

namespace TELTATRO.LicensingKit
{
	public partial class EnterLicenseSelectMethodDialogPage : Dialog
	{
		#region Ctors, dtors, and Initializers

		public EnterLicenseSelectMethodDialogPage()
		{
			InitializeComponent();
		}

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();

			web.Text							= S.Get(167, "Activate over the Internet");
			phone.Text							= S.Get(104, "Activate over the phone");
			sync_Method.Text					= S.Get(61, "Action");
			groupBox1.Text						= S.Get(63, "Info");
			Text								= S.Get(15, "Start");
			sync_UseProxyConnection.Text		= S.Get(258, "Use proxy server");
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
			return base.OnControlClicked(c);
		}

		#region DialogActivated

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);

			if ( !PreviewMode )
			{
				WizardDialog.WizardSubheading = S.Get(105, "Select activation method");
				// Cleared first so Next has no target until OnUpdateUI sets a route; if neither
				// option is selected it stays null.
				WizardDialog.SetNextPage(null);

				WizardDialog.MakeCancelButtonCancelButton();

				// The cast passes null through, so this is null only when no wizard owns the page.
				if ( EnterLicenseWizardDialog != null )
				{
					string key = this.RootDialog.PropertyBag.GetString("LicenseKey");

					if ( this.EnterLicenseWizardDialog.LicenseController.IsTrialExtender(key) )
					{
						// Trial-extender keys are held to the web route: phone is unchecked and
						// disabled before web is checked and focused.
						phone.Checked	= false;
						phone.Enabled	= false;
						web.Checked		= true;
						web.Select();
					}
					else
					{
						// Enabled again when Back led from an extender key to another key.
						phone.Enabled	= true;
					}
				}
			}

			// Runs after the selection changes above so the next page and info text match them; in
			// preview mode it returns early.
			OnUpdateUI(null);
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

			// In preview mode routing, info text and the proxy box are left untouched.
			if ( PreviewMode )
			{
				return;
			}

			string select = GetControlString(sync_Method);

			if ( select == "web" )
			{
				string next = string.Empty;

				string key = this.RootDialog.PropertyBag.GetString("LicenseKey");

				// Example: an evaluation key with the proxy box checked routes to "Proxy", which
				// the wizard builds with "Register"; with the box unchecked it goes straight to
				// "Register"; any other key goes to "UserInfo".
				if ( this.EnterLicenseWizardDialog.LicenseController.IsEvaluationKey(key) || this.EnterLicenseWizardDialog.LicenseController.IsTrialExtender(key) )
				{
					if ( sync_UseProxyConnection.Checked )
					{
						next = "Proxy";
					}
					else
					{
						next = "Register";
					}
				}
				else
				{
					next = "UserInfo";
				}

				// Cleared so no finish action left by another page, such as "close-success",
				// applies while this route is active.
				WizardDialog.FinishAction = null;
				WizardDialog.SetNextPage(next);

				WizardDialog.MakeCancelButtonCancelButton();

				if ( this.EnterLicenseWizardDialog.LicenseController.IsTrialExtender(key) )
				{
					mInfoLabel.Text = S.Get(106, "To extend your trial your product must contact the TorbeTra activation servers to validate the trial extender key.");
				}
				else
				{
					mInfoLabel.Text = S.Get(107, "This method will have your product contact the TorbeTra activation service to activate.");
				}
				// Proxy use is offered only on the web route.
				sync_UseProxyConnection.Enabled = true;
			}
			else if ( select == "phone" )
			{
				WizardDialog.FinishAction = null;
				WizardDialog.SetNextPage("Phone");

				WizardDialog.MakeCancelButtonCancelButton();

				mInfoLabel.Text = S.Get(108, "This method will have you call a TorbeTra customer service representative in order to activate your product.");
				sync_UseProxyConnection.Enabled = false;
				// Unchecked as well as disabled, so switching back to web starts with the box
				// clear and does not route to "Proxy" by a hidden earlier choice.
				sync_UseProxyConnection.Checked = false;
			}
		}
		#endregion

		protected override void OnValidateInput(CancelEventArgs e)
		{
			base.OnValidateInput(e);

			if ( GetControlString(sync_Method) == "web" )
			{
				string key = this.RootDialog.PropertyBag.GetString("LicenseKey");

				// Evaluation keys on the web route are never sent to "UserInfo", so placeholder
				// values are written to the root property bag for FirstName, LastName and
				// EmailAddress instead.
				if ( this.EnterLicenseWizardDialog.LicenseController.IsEvaluationKey(key) )
				{
					RootDialog.PropertyBag["FirstName"]					= "evaluationuser";
					RootDialog.PropertyBag["LastName"]					= "evaluationuser";
					RootDialog.PropertyBag["EmailAddress"]				= "evaluationuser";
				}
			}
		}
	}
}
