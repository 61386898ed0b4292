/*
 * Runs LicenseController.Start on the UI thread with nothing stored and steers its wizard through
 * Host.Drive. The first step checks that the front page is shown and picks the trial option, and
 * the second clicks the accept button. Start must then return true with the trial running and
 * recorded in the user registry.
 */
using System.Windows.Forms;
using TELTATRO.AppKit;
using Xunit;

namespace TELTATRO.LicensingKit.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartWithNothingStoredOpensTheWizardAndFinishOnTryRunsTheTrial()
		{
			LicenseController controller = Host.NewController("start");
			bool started = false;
			bool wizardShown = false;

			Host.OnUiThread(() =>
			{
				using (Host.Drive(
					() =>
					{
						EnterLicenseWizardDialog wizard = Host.OpenForm<EnterLicenseWizardDialog>();
						wizardShown = Host.Page(wizard) is EnterLicenseFrontPageDialogPage;
						Host.Find<RadioButton>(wizard, "mTry").Checked = true;
					},
					() => Host.OpenForm<EnterLicenseWizardDialog>().AcceptButton.PerformClick()))
				{
					started = controller.Start(null);
				}
			});

			Assert.True(wizardShown);
			Assert.True(started);
			Assert.True(controller.InTrial);
			Assert.True(controller.UserLicenseRegistry.GetBool(controller.InTrialString, false));
		}
	}
}
