/*
 * Wizard page where the user types or imports an activation code, which is checked offline before
 * the wizard moves on to its "End" page. Next stays enabled only while the text box is non-empty.
 * ValidateInput checks the code against values that earlier pages left in the wizard's shared bag,
 * together with this machine's fingerprint and the running version. On success it records the code
 * and activation times in the controller's data file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TELTATRO.ActivationCommonKit;
using TELTATRO.LicensingKit.Properties;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Interaction logic for EnterActivationCodePage.xaml
	/// </summary>
	public partial class EnterActivationCodePage : WizardPageControl
	{
		public override string NextPage
		{
			get
			{
				return "End";
			}
		}

		public EnterActivationCodePage()
		{
			InitializeComponent();
		}

		public override bool IsNextEnabled()
		{
			return !string.IsNullOrEmpty(mActivationCode.Text);
		}

		public override void LoadContentBag()
		{
			base.LoadContentBag();
		}
		
		public override void SaveContentBag()
		{
			// SelectPage calls this only after ValidateInput has returned true, so the bag only
			// ever receives a code that passed verification, here trimmed.
			WizardDialog.Bag["ActivationCode"] = mActivationCode.Text.Trim();
		}

		public override bool ValidateInput()
		{
			// Only emptiness is checked here; whitespace-only text goes on to the offline
			// verification.
			if (string.IsNullOrEmpty(mActivationCode.Text))
			{
				MessageBox.Show(S.Get(209, "Please enter an activation code"), S.Get(67, "Activation Code"), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			var key = WizardDialog.Bag.GetString("LicenseKey");
			var email = WizardDialog.Bag.GetString("EmailAddress");
			var code = mActivationCode.Text;
			// The license key and e-mail come from the bag, filled by earlier pages or preloaded
			// from the registry, and the major and minor version numbers of the running
			// application are passed as well.
			if (!WizardDialog.LicenseController.VerifyActivationCodeOffline(code, key, LicenseController.MachineFingerprint, email, Branding.GetProductCodeForBrand(Branding.Name), TELTATRO.AppKit.Application.Shared.Version.Major, TELTATRO.AppKit.Application.Shared.Version.Minor))
			{
				MessageBox.Show(S.Get(71, "Please enter a valid activation code"), S.Get(67, "Activation Code"), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			WizardDialog.LicenseController.DataFile.ActivationCodeXml = mActivationCode.Text;
			WizardDialog.LicenseController.LastActivation = DateTime.Now;
			// For evaluation keys, the counter of online activation checks is reset to zero once a
			// code is accepted.
			if (LicenseKey.IsEvaluationKey(key))
				WizardDialog.LicenseController.DataFile.EvaluationOnlineActivationChecks = 0;
			WizardDialog.LicenseController.DataFile.ActivationDate = DateTime.Now;
			// The bag's contents are copied into the data file after the individual activation
			// fields above have been set.
			WizardDialog.LicenseController.DataFile.SetFromPropertyBag(WizardDialog.Bag);
			WizardDialog.LicenseController.UserRegistrationRegistry.Set(WizardDialog.LicenseController.CheckRegistration, false);

			return true;
		}

		private void WizardPageControl_Loaded(object sender, RoutedEventArgs e)
		{
			mManualActivationHeader.Content = S.Get(210, "Manual Activation Code");
			mActivationCodeHeader.Text = S.Get(260, @"Copy and paste the activation code into the window below, or click the Browse button to import the Activation file that was attached to the email provided by Fabrikam. Then click Next.");
			mActivationCodeText.Text = S.Get(164, "Activation Code:");
			mLoadActivationCode.Content = S.Get(261, "Browse");
		}

		private void mLoadActivationCode_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog();
			dlg.DefaultExt = ".txt";
			dlg.Filter = "Text Files (.txt)|*.txt";
			dlg.Title = S.Get(262, "Select Activation Code File");
			// ShowDialog returns a nullable bool; only an explicit true loads a file, so
			// cancelling or closing the dialog leaves the box as it was.
			var result = dlg.ShowDialog(WizardDialog);
			if (result == true)
			{
				var fileContent = FileSystem.Shared.TryReadStringFromDisk(new Url(dlg.FileName));
				// A null or empty read result leaves the current text untouched instead of
				// clearing it.
				if (!string.IsNullOrEmpty(fileContent))
				{
					mActivationCode.Text = fileContent.Trim();
				}
			}
		}
	}
}
