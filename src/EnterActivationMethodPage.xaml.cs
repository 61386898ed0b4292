/*
 * Wizard page for choosing between internet and manual activation. Its NextPage value decides
 * where Next goes: the proxy page when internet and proxy are both checked, the product activation
 * page for internet alone, or the activation code page for manual. LoadContentBag restores the
 * earlier choice from the bag, and SaveContentBag writes it back as "Internet" or "Phone". Keys
 * recognised as trial extenders always get internet activation. On initialization the page builds
 * the manual instructions with a mailto link. On load it shows the license key and machine
 * fingerprint that the user sends for manual activation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using TELTATRO.LicensingKit.Properties;
using TELTATRO.CoreKit;
using Microsoft.Win32;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Interaction logic for EnterActivationMethodPage.xaml
	/// </summary>
	public partial class EnterActivationMethodPage : WizardPageControl
	{
		/// <summary>
		/// SelectPage calls LoadContentBag before adding the page to the grid, so this field is set
		/// before UserControl_Loaded copies it into the text box.
		/// </summary>
		private string mLicenseKey;

		public override string NextPage
		{
			get
			{
				if (mInternetActivationOption.IsChecked == true)
				{
					if (mUseProxyOption.IsChecked == true)
						return "Proxy";

					return "ActivateProduct";
				}
				else if (mManualActivationOption.IsChecked == true)
				{
					return "ActivationCode";
				}

				// When neither option is checked there is no next page; SelectPage returns false
				// for a null name, and IsNextEnabled keeps Next disabled in that state.
				return null;
			}
		}

		public EnterActivationMethodPage()
		{
			InitializeComponent();
		}

		public override bool IsNextEnabled()
		{
			return (mInternetActivationOption.IsChecked == true || mManualActivationOption.IsChecked == true);
		}

		public override bool ValidateInput()
		{
			return (mInternetActivationOption.IsChecked == true || mManualActivationOption.IsChecked == true);
		}

		public override void LoadContentBag()
		{
			mLicenseKey = WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("LicenseKey"), string.Empty) as string;

			
			// Trial-extender keys ignore any saved method and always start with internet
			// activation selected.
			if (WizardDialog.LicenseController.IsTrialExtender(mLicenseKey))
			{
				mInternetActivationOption.IsChecked = true;
			}
			else
			{
				
				// A missing entry defaults to "Internet"; a stored value other than "Internet" or
				// "Phone" leaves both options unchecked.
				var savedActivationMethod = WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("ActivationMethod"), "Internet") as string;
				if (savedActivationMethod == "Internet")
				{
					var strUseProxy = WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("UseProxyConnection"), "false") as string;
					bool useProxy = false;
					// bool.TryParse ignores case and yields false on failure, so "True" gives true
					// while "yes" or a missing value gives false.
					bool.TryParse(strUseProxy, out useProxy);
					mInternetActivationOption.IsChecked = true;
					mUseProxyOption.IsChecked = useProxy;
				}
				else if (savedActivationMethod == "Phone")
				{
					mManualActivationOption.IsChecked = true;
				}
			}
		}

		public override void SaveContentBag()
		{
			string activationMethod = "Internet";
			// Every state other than manual is saved as "Internet", including the case where
			// neither option is checked.
			if (mManualActivationOption.IsChecked == true)
				activationMethod = "Phone";

			WizardDialog.Bag["ActivationMethod"] = activationMethod;
			// The proxy flag is written only for internet activation, so choosing manual leaves
			// any earlier UseProxyConnection value in the bag.
			if (mInternetActivationOption.IsChecked == true)
			{
				WizardDialog.Bag["UseProxyConnection"] = mUseProxyOption.IsChecked.GetValueOrDefault().ToString();
			}
		}

		private void UserControl_Initialized(object sender, EventArgs e)
		{
			var customerCareStr = S.Get(212, "Or call Fabrikam Customer Care with the above information");
			var customerCareNumberNaStr = S.Get(213, "North America: 1-800-555-0100");
			var customerCareNumberIntlStr = S.Get(214, "International: +1-555-555-0199");
			var internetActivationMsg = S.Get(107, "This method will have your product contact the Fabrikam activation service to activate.");
			
			var manualText = S.Get(215, "Copy and Paste the information below and email to ");
			var email = S.Get(216, "customerservice@fabrikam.example");
			var additionalText = S.Get(217, "Please be sure to include the End User's email address.");

			// A trailing space is added so the text does not run straight into the e-mail link
			// that follows it in the same paragraph.
			if (!manualText.EndsWith(" "))
			{
				manualText += " ";
			}

			mSelectMethodText.Content = S.Get(105, "Select activation method");
			mInternetActivationOption.Content = S.Get(218, "Internet Activation");
			mManualActivationOption.Content = S.Get(219, "Manual Activation");
			mUseProxyOption.Content = S.Get(220, "Use Proxy Server");

			mManualActivationHeaderText.Inlines.Add(new Run(manualText));

			Hyperlink hyperlink = new Hyperlink(new Run(email));
			// The mailto URI is built from the same string that is shown as the link text.
			hyperlink.NavigateUri = new Uri(string.Format("mailto:{0}", email));
			hyperlink.RequestNavigate += link_RequestNavigate;
			mManualActivationHeaderText.Inlines.Add(hyperlink);
			mManualActivationHeaderText.Inlines.Add(new Run("\n"));
			mManualActivationHeaderText.Inlines.Add(new Bold(new Run(additionalText)));

			// The three contact strings are joined with the platform newline so that each one
			// appears on its own line.
			mManualActivationContactText.Text = String.Join(Environment.NewLine, new string[]{
																				  customerCareStr,
																				  customerCareNumberNaStr,
																				  customerCareNumberIntlStr});
			mInternetActivationMessageText.Text = internetActivationMsg;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			mManualActivationLicenseCodeLabel.Content = S.Get(30, "License Code:");
			mManualActivationLicenseCode.Text = mLicenseKey;
			mManualActivationMachineIDLabel.Content = S.Get(221, "Machine ID:");
			mManualActivationMachineID.Text = LicenseController.MachineFingerprint;
		}

		private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// A process is started for the link's URI, and marking the event handled stops WPF
			// from also trying to navigate.
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}
	}
}
