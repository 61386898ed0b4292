using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Threading;
using System.Net;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.ActivationCommonKit;


namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Interaction logic for ActivateProductPage.xaml
	/// </summary>
	public partial class ActivateProductPage: WizardPageControl
	{
		#region Properties
		public override string NextPage
		{
			get { return "End"; }
		}
		#endregion

		#region C'Tor/D'Tor
		public ActivateProductPage()
		{
			InitializeComponent();
		}
		#endregion

		#region WizardPageControl Members
		/// <summary>
		/// Back stays disabled while the request is in flight. It also stays disabled once the
		/// result is Activated or Trial, so a recorded activation can't be re-entered.
		/// </summary>
		public override bool IsBackEnabled()
		{
			// While we are checking for activation,
			// the user is not allowed to go back.

			if(mInActivation)
				return false;

			// otherwise if activation failed, user can go back
			// and select another option.
			if(mActivationStatus != null &&
				(mActivationStatus.Status == ActivationStatusCode.Activated ||
				mActivationStatus.Status == ActivationStatusCode.Trial))
			{
				return false;
			}

			return true;
		}

		public override bool IsNextEnabled()
		{
			return false;
		}

		public override void LoadContentBag()
		{
			// Do nothing
		}

		public override void SaveContentBag()
		{
			// Do nothing
		}

		/// <summary>
		/// Leaving the page is allowed once activated, or whenever no request is running.
		/// </summary>
		public override bool ValidateInput()
		{
			if(WizardDialog.IsActivated)
				return true;

			return !mInActivation;
		}
		#endregion

		#region Event Handlers
		private void WizardPageControl_Initialized(object sender, EventArgs e)
		{
			mSelectMethodText.Content			= S.Get(75,  "Activating Product");
			mProgressActivatingText.Content	= S.Get(202, "Attempting to activate your product. Please wait while we contact TorbeTra Activation Service.");
			mProgressWaitingText.Content		= S.Get( 23, "Waiting for response from madcapsoftware.com...");
		}
		private void WizardPageControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Show the progress bar
			mProgress.Visibility = Visibility.Visible;

			// Start background work
			StartBackgroundTask();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Set the flags and clear the old result before the task starts. IsBackEnabled and
		/// ValidateInput read these fields on the UI thread.
		/// </summary>
		private void StartBackgroundTask()
		{
			mInActivation			= true;
			mActivationStatus		= null;
			mActivationException	= null;

			Task bgTask = Task.Factory.StartNew(() => ActivateProduct());

			// The continuation runs on the UI thread's synchronization context, because
			// ProcessActivationStatus touches controls and shows message boxes. ActivateProduct
			// catches every exception, so the continuation always runs.
			bgTask.ContinueWith(_ => OnBackgroundTaskFinished(),
				CancellationToken.None,
				TaskContinuationOptions.None,
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void OnBackgroundTaskFinished()
		{
			try
			{
				ProcessActivationStatus();
			}
			finally
			{
				// The finally block always ends the in-flight state, even if processing throws. An
				// unsuccessful result is dropped so that Back is re-enabled.
				mInActivation = false;

				if(WizardDialog.IsActivated == false)
				{
					mActivationStatus = null;
				}
			}
		}

		/// <summary>
		/// This runs on a worker thread. It only gathers inputs and calls the service; the result
		/// or exception goes into fields that are read back on the UI thread.
		/// </summary>
		private void ActivateProduct()
		{
			try
			{
				string		licenseKey		= WizardDialog.Bag.GetString("LicenseKey");
				string		email			= WizardDialog.Bag.GetString("EmailAddress");
				string		firstname		= WizardDialog.Bag.GetString("FirstName");
				string		lastname		= WizardDialog.Bag.GetString("LastName");
				string		ipAddress		= NetworkHelpers.GetIPAddress();
				string		machine			= System.Environment.MachineName;
				string		fingerprint		= LicenseController.MachineFingerprint;
				string		domain			= NetworkHelpers.GetNetworkDomainName();
				string		productCode		= Branding.GetProductCodeForBrand(Branding.Name);
				int			programVersion	= GlobalVariables.ProgramVersionValue;
				ActivationClient  service = WizardDialog.LicenseController.ServiceClient;

				if(WizardDialog.Bag.GetBoolean("UseProxyConnection", false))
				{
					// retrieve proxy settings
					string sProxyAddress		= WizardDialog.Bag.GetString("ProxyAddress");
					string sProxyPort			= WizardDialog.Bag.GetString("ProxyPort");
					bool bEnableAuthentication	= WizardDialog.Bag.GetBoolean("ProxyEnableAuthentication", false);

					string sUserName			= null;
					string sPassword			= null;
					// TryParse overwrites this value with 0 when parsing fails, so the 80 never
					// survives a bad port string.
					int iProxyPort				= 80;

					int.TryParse(sProxyPort, out iProxyPort);
					WebProxy proxy = new WebProxy(sProxyAddress, iProxyPort);

					if(bEnableAuthentication == true)
					{
						sUserName					= WizardDialog.Bag.GetString("ProxyUsername");
						sPassword					= WizardDialog.Bag.GetString("ProxyPassword");
						proxy.Credentials			= new NetworkCredential(sUserName, sPassword);
					}
					// The proxy is set on the shared ServiceClient, so it stays in effect for
					// later calls through that client.
					service.ReinitializeClient(proxy);
				}

				mActivationStatus = service.ActivateProduct(licenseKey, productCode,
				new UpdateVersion(TELTATRO.AppKit.Application.Shared.Version), fingerprint, machine, domain, email, firstname, lastname,
				ipAddress, ActivationCode.CurrentActivationRequestVersion).Result;
			}
			catch(Exception ex)
			{
				mActivationException = ex;
			}
		}

		private void ProcessActivationStatus()
		{
			mInActivation		= false;
			mProgress.Visibility	= Visibility.Hidden;

			// A null status means the call threw or returned nothing. The page stays open so the
			// user can go back and retry.
			if(mActivationStatus == null)
			{
				String message = null;

				if(mActivationException != null)
				{
					message = String.Format(S.Get(103, "Failed to activate product.\n\nProblem could be network related, please try again later.\n\nInternal error messsage: {0}"), mActivationException.Message);
				}
				else
				{
					message = S.Get(203, "Failed to activate product.\n\nProblem could be network related, please try again later.");
				}

				MessageBox.Show(message, S.Get(204, "Activation Error"), MessageBoxButton.OK);
				return;
			}

			// For any other failure the license is marked not OK. The dialog closes with a false
			// result except on product code or product version failures, where the wizard stays
			// open.
			if(mActivationStatus.Status != ActivationStatusCode.Activated &&
				mActivationStatus.Status != ActivationStatusCode.Trial)
			{
				// On Activation Failure, return to License Dialog
				WizardDialog.IsLicenseOk = false;
				String message = WizardDialog.LicenseController.GetActivationErrorMessage(mActivationStatus.Status);
				MessageBox.Show(message, S.Get(204, "Activation Error"),
					MessageBoxButton.OK);

				if(mActivationStatus.Status != ActivationStatusCode.ProductCodeFailure &&
					mActivationStatus.Status != ActivationStatusCode.ProductVersionFailure)
				{
					// okay to continue running
					WizardDialog.DialogResult	= false;
					WizardDialog.Close();
				}
				return;
			}

			// check for a status code of Trial
			if(mActivationStatus.Status == ActivationStatusCode.Trial)
			{
				WizardDialog.IsLicenseOk	= true;
				WizardDialog.IsInTrial		= true;

				// Clear trial info and update license key
				WizardDialog.LicenseController.ResetTrialKeyValues(mActivationStatus.ExpiredDate);

				WizardDialog.GoNext();
				return;
			}

			// An activation code was returned
			// To verify that we received a proper activation code, we simply confirm that we received a valid HashString
			// that is generated using the licensekey and the machine Fingerprint sent in through the ActivateProduct
			// method and the activation code returned in the class
			string		licenseKey		= WizardDialog.Bag.GetString("LicenseKey");
			string		email			= WizardDialog.Bag.GetString("EmailAddress");
			string		productCode		= Branding.GetProductCodeForBrand(Branding.Name);
			string		activationCode	= mActivationStatus.ActivationCode;

			// bool local Verify will validate the hashstring we received with a string generated locally with
			// legit input we pass as well as input from the activation result.
			bool verified = WizardDialog.LicenseController.VerifyActivationCode(activationCode, licenseKey,
				LicenseController.MachineFingerprint, email, productCode, TELTATRO.AppKit.Application.Shared.Version.Major, TELTATRO.AppKit.Application.Shared.Version.Minor);
			// Nothing is written to the DataFile unless the code verifies against the locally
			// known key, fingerprint, e-mail, product code and version.
			if(verified == false)
			{
				// if for some reason the activation code couldn't be verified
				MessageBox.Show(S.Get(166, "Received activation code from madcapsoftware.com but the code is not correct.\n\nPlease contact TorbeTra Software for further assistance."),
					S.Get(204, "Activation Error"), MessageBoxButton.OK);
				return;
			}

			// Once we have confirmed the activation, write the new key to the DataFile.
			WizardDialog.LicenseController.DataFile.ActivationCodeXml = mActivationStatus.ActivationCode;

			if(mActivationStatus.WarnSubscriptionDaysLeft != null)
			{
				WizardDialog.LicenseController.DataFile.WarnSubscriptionDaysLeft = mActivationStatus.WarnSubscriptionDaysLeft.Value;
			}

			// check for Evaluation specifications in license file
			if(mActivationStatus.EvaluationOnlineActivationChecks != null)
			{
				WizardDialog.LicenseController.DataFile.EvaluationOnlineActivationChecks	= mActivationStatus.EvaluationOnlineActivationChecks.Value;
				// The count starts at 1 because this activation is itself the first online check.
				WizardDialog.LicenseController.DataFile.EvaluationOnlineActivationCount	= 1;
			}

			// IsActivated is set only after the DataFile is updated. OnBackgroundTaskFinished
			// relies on this flag to keep the status.
			WizardDialog.LicenseController.DataFile.ActivationDate	= DateTime.Now;
			WizardDialog.IsActivated																	= true;

			WizardDialog.GoNext();
		}
		#endregion

		#region Private Variables
		private bool							mInActivation = true;
		private AppActivation				mActivationStatus;
		private Exception						mActivationException;
		#endregion
	}
}
