/*
 * Wizard page that collects a proxy address, a port and optional credentials, and always leads to
 * "ActivateProduct". LoadContentBag fills the controls from string entries in the wizard bag.
 * SaveContentBag writes trimmed control values back under the same keys. ValidateInput gates
 * navigation by showing an error box and returning false at the first missing or malformed field.
 * Flags travel through the bag as text: the "True"/"False" written on save are parsed back by
 * Boolean.TryParse on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Interaction logic for EnterProxyInformationPage.xaml
	/// </summary>
	public partial class EnterProxyInformationPage: WizardPageControl
	{
		#region Properties
		public override string NextPage
		{
			get { return "ActivateProduct"; }
		}
		#endregion

		#region Construction and Destruction
		public EnterProxyInformationPage()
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
			// Every key falls back to a default when absent, and each cast assumes the stored
			// value is text, which SaveContentBag ensures for the entries it writes.
			String sProxyServerAddress		= (string)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("ProxyAddress"), String.Empty);
			String sProxyServerPort			= (string)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("ProxyPort"), String.Empty);
			String sProxyEnableAuthentication= (string)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("ProxyEnableAuthentication"), "false");
			String sAuthenticationUsername	= (string)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("ProxyUsername"), String.Empty);
			String sAuthenticationPassword	= (string)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("ProxyPassword"), String.Empty);
			String sSaveCredentials			= (string)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("SaveCredentials"), "false");

			mProxyServerAddress.Text	= sProxyServerAddress;
			mProxyServerPort.Text		= sProxyServerPort;

			bool bEnableAuthentication = false;
			// Text that does not parse, such as "yes", leaves the flag false, since TryParse sets
			// its out value to false on failure.
			Boolean.TryParse(sProxyEnableAuthentication, out bEnableAuthentication);
			mEnableAuthentication.IsChecked = bEnableAuthentication;

			mAuthenticationUsername.Text	= sAuthenticationUsername;
			mAuthenticationPassword.Password= sAuthenticationPassword;

			bool bSaveCredentials = false;
			Boolean.TryParse(sSaveCredentials, out bSaveCredentials);
			mAuthenticationSaveCredentials.IsChecked = bSaveCredentials;
		}

		public override void SaveContentBag()
		{
			WizardDialog.Bag["ProxyAddress"]				= mProxyServerAddress.Text.Trim();
			WizardDialog.Bag["ProxyPort"]					= mProxyServerPort.Text.Trim();
			// The check state is stored as bool.ToString text, "True" or "False"; an indeterminate
			// box counts as false.
			WizardDialog.Bag["ProxyEnableAuthentication"]= mEnableAuthentication.IsChecked.GetValueOrDefault().ToString();
			// Credentials and the save flag are written only when authentication is checked,
			// matching validation, which requires them only then.
			if(mEnableAuthentication.IsChecked.GetValueOrDefault() == true)
			{
				WizardDialog.Bag["ProxyUsername"]	= mAuthenticationUsername.Text.Trim();
				// The password is stored exactly as typed; only the text-box values are trimmed.
				WizardDialog.Bag["ProxyPassword"]	= mAuthenticationPassword.Password;
				WizardDialog.Bag["SaveCredentials"]	= mAuthenticationSaveCredentials.IsChecked.GetValueOrDefault().ToString();
			}
		}

		public override bool ValidateInput()
		{
			// Checks run in screen order and stop at the first failure, so the user sees one
			// message at a time.
			if(String.IsNullOrEmpty(mProxyServerAddress.Text.Trim()))
			{
				MessageBox.Show(S.Get(234, "Enter the proxy server address."),
					S.Get(235, "Proxy Settings Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			// The trimmed port text is accepted only if IntegerValidator.TryValidate returns true;
			// the same trimmed text is what SaveContentBag stores.
			IntegerValidator portValidator = new IntegerValidator("Port", false);
			if(portValidator.TryValidate(mProxyServerPort.Text.Trim()) == false)
			{
				MessageBox.Show(S.Get(236, "Enter a proxy server port."),
					S.Get(235, "Proxy Settings Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			if(mEnableAuthentication.IsChecked.GetValueOrDefault() == true)
			{
				if(String.IsNullOrEmpty(mAuthenticationUsername.Text.Trim()))
				{
					MessageBox.Show(S.Get(237, "Enter a user name for the proxy server."),
						S.Get(235, "Proxy Settings Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
					return false;
				}

				// The password is tested without trimming, so a password made only of spaces
				// passes.
				if(String.IsNullOrEmpty(mAuthenticationPassword.Password))
				{
					MessageBox.Show(S.Get(238, "Enter a password for the proxy server."),
						S.Get(235, "Proxy Settings Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
					return false;
				}
			}

			return true;
		}
		#endregion

		#region Event Handlers
		private void WizardPageControl_Initialized(object sender, EventArgs e)
		{
			mProxyHeader.Content				= S.Get(191, "Enter the proxy server information");
			mProxyServerText.Content		= S.Get(239, "Proxy Server");
			mProxyServerAddressText.Text	= S.Get(240, "Address:");
			mProxyServerPortText.Text		= S.Get(241, "Port:");
			mAuthenticationText.Content	= S.Get(242, "Authentication (optional)");
			mEnableAuthentication.Content	= S.Get(186, "Enable Authentication");
			mAuthenticationUsernameText.Text	= S.Get(243, "Username:");
			mAuthenticationPasswordText.Text	= S.Get(244, "Password:");
			mAuthenticationSaveCredentials.Content = S.Get(181, "Save Credentials");
		}
		private void WizardPageControl_Loaded(object sender, RoutedEventArgs e)
		{
		}
		#endregion
	}
}
