/*
 * Checks the trial clock of LicenseController with the 20-day trial that Host.NewController gives.
 * SetTrialStart rewrites the start date in the registry to stand for days gone by or a moved
 * clock, and then InitTrialKeyValues, IsTrialExpired, StartNoWizardReviewMode and
 * ResetTrialKeyValues are checked against it. The review test saves and restores the static
 * GlobalVariables flags it changes.
 */
using System;
using System.Xml;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.LicensingKit.Tests
{
	public class TrialTests
	{
		[Fact]
		public void ReviewModeRunsTheTrialWhileDaysAreLeftAndFreeReviewOnceItIsOver()
		{
			bool inTrial = GlobalVariables.InTrial, inFreeReview = GlobalVariables.InFreeReview;
			try
			{
				LicenseController fresh = Host.NewController("review");
				// A fresh controller runs review mode as a trial with the full 20 days and records
				// that flag in the registry.
				Assert.True(fresh.StartNoWizardReviewMode(null));
				Assert.True(fresh.InTrial);
				Assert.False(fresh.InFreeReview);
				Assert.Equal(20, fresh.TrialDaysLeft);
				Assert.True(fresh.UserLicenseRegistry.GetBool(fresh.InTrialString, false));

				LicenseController over = Host.NewController("review");
				// A start 30 days ago lies past the 20 days, so review mode still succeeds, but as
				// free review, and the registry's trial flag is cleared.
				SetTrialStart(over, DateTime.Now.AddDays(-30));
				Assert.True(over.StartNoWizardReviewMode(null));
				Assert.False(over.InTrial);
				Assert.True(over.InFreeReview);
				Assert.True(GlobalVariables.InFreeReview);
				Assert.False(over.UserLicenseRegistry.GetBool(over.InTrialString, true));
			}
			finally
			{
				GlobalVariables.InTrial = inTrial;
				GlobalVariables.InFreeReview = inFreeReview;
			}
		}

		[Fact]
		public void TrialDaysCountFromTheStoredStartAndAClockSetBackIsReportedOnceThenTheTrialStaysExpired()
		{
			LicenseController controller = Host.NewController("days");
			controller.InitTrialKeyValues();
			Assert.Equal(20, controller.TrialDaysLeft);
			Assert.False(controller.IsTrialExpired());

			// Started 5.5 days ago: the partial day counts for the user.
			SetTrialStart(controller, DateTime.Now.AddDays(-5.5));
			controller.InitTrialKeyValues();
			Assert.Equal(15, controller.TrialDaysLeft);

			// The clock moved back 3 days behind the last check: more days left than last time.
			SetTrialStart(controller, DateTime.Now.AddDays(-2.5));
			// The clock-back is reported once by throwing. After that TrialDaysLeft is -1, and
			// later checks stay at -1 without throwing.
			Assert.Throws<LicensingException>(() => controller.InitTrialKeyValues());
			Assert.Equal(-1, controller.TrialDaysLeft);
			controller.InitTrialKeyValues();
			Assert.Equal(-1, controller.TrialDaysLeft);
			Assert.True(controller.IsTrialExpired());

			// The clock moved back before the start: the start lies in the future.
			LicenseController behindStart = Host.NewController("days");
			behindStart.InitTrialKeyValues();
			SetTrialStart(behindStart, DateTime.Now.AddDays(2));
			Assert.Throws<LicensingException>(() => behindStart.InitTrialKeyValues());
			Assert.True(behindStart.IsTrialExpired());
			behindStart.InitTrialKeyValues();
			Assert.Equal(-1, behindStart.TrialDaysLeft);
		}

		[Fact]
		public void ResetRestartsAnExpiredTrialClampedToTheTrialLength()
		{
			LicenseController controller = Host.NewController("reset");
			SetTrialStart(controller, DateTime.Now.AddDays(-30));
			Assert.True(controller.IsTrialExpired());

			// The reset's length of 10 is stored in the data file as TrialExtensionLength, so the
			// expiry check passes again.
			controller.ResetTrialKeyValues(DateTime.Now.AddDays(10));
			Assert.Equal(10, controller.TrialDaysLeft);
			Assert.Equal(10, controller.DataFile.TrialExtensionLength);
			Assert.False(controller.IsTrialExpired());
			Assert.Equal(10, controller.TrialDaysLeft);

			controller.ResetTrialKeyValues(DateTime.Now.AddDays(30));
			Assert.Equal(20, controller.TrialDaysLeft);
			controller.ResetTrialKeyValues(DateTime.Now.AddDays(-3));
			Assert.Equal(0, controller.TrialDaysLeft);
			// A null end date gives back the full 20-day length.
			controller.ResetTrialKeyValues(null);
			Assert.Equal(20, controller.TrialDaysLeft);
			Assert.False(controller.IsTrialExpired());
		}

		/// <summary>
		/// Writes the start date of the controller's trial record (HKCU Software/Microsoft/ImageLists)
		/// under the name InitTrialKeyValues derives, as a moved clock would leave it.
		/// </summary>
		private static void SetTrialStart(LicenseController controller, DateTime start)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(controller.PublicKey.ToFileSystemPath());
			// The name must match InitTrialKeyValues' naming exactly, or the value written here is
			// never read.
			string name = string.Format("Trial_{0}", doc.OuterXml.GetHashCode() + controller.TrialVersion) + controller.KeyVersion + "_StartDate";
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\ImageLists"))
				key.SetValue(name, Value.GetStringValue(start));
		}
	}
}
