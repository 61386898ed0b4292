/*
 * Final wizard page that reports success. It turns off Back and turns on Finish. On load it asks
 * the license controller whether the "LicenseKey" bag entry is a trial extender, and picks the
 * matching message. It neither reads nor writes bag content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Interaction logic for ActivationCompletePage.xaml
	/// </summary>
	public partial class ActivationCompletePage: WizardPageControl
	{
		#region Construction and Destruction

		public ActivationCompletePage()
		{
			InitializeComponent();
		}
		#endregion

		#region WizardPageControl Members
		public override bool IsBackEnabled()
		{
			return false;
		}

		public override bool IsFinishEnabled()
		{
			return true;
		}

		public override void LoadContentBag()
		{
			// Do nothing
		}

		public override void SaveContentBag()
		{
			// Do nothing
		}
		#endregion

		#region Event Handlers
		private void WizardPageControl_Initialized(object sender, EventArgs e)
		{
			mActivationCompleteText.Content	= S.Get(205, "Activation Complete");
			mCongratulationsText.Text			= S.Get(206, "Congratulations!");
		}
		private void WizardPageControl_Loaded(object sender, RoutedEventArgs e)
		{
			bool isTrialExtender = WizardDialog.LicenseController.IsTrialExtender(WizardDialog.Bag.GetString("LicenseKey"));

			if(isTrialExtender)
			{
				// The trial-extender answer selects one of two localized messages, each formatted
				// with the program title in place of {0}.
				mActivationSuccessText.Content = String.Format(S.Get(207, "You have successfully extended your trial for {0}"), GlobalVariables.ProgramTitle);
			}
			else
			{
				mActivationSuccessText.Content = String.Format(S.Get(208, "You have successfully activated {0}"), GlobalVariables.ProgramTitle);
			}
		}
		#endregion
	}
}
