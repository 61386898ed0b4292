/*
 * Exercises LicenseController end to end on real data files. Each test gets a controller from
 * Host.NewController, plants an activation with StoreActivation, and checks what the controller
 * does when the activation server answers or, inside Host.Offline, when no network can be reached.
 * Restart builds a second controller on the same data file, so a test sees what was written to
 * disk rather than held in memory. Notification and purchase tests compare texts and URLs built
 * from the key type and stored dates; OpenedUrls catches purchase URLs through scripts on PATH.
 */
using System;
using System.Globalization;
using System.IO;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.LicensingKit.Tests
{
	public class LicenseControllerTests
	{
		const string Standard = "STpTyG-JMuHbE-L31IeL-2HPcHy-GcFRl1-SPnXNY-vMIHa/-2o76um-fXfKm/-r5kJP1-VrT+1F-Jokfyf";
		/// <summary>
		/// The floating key, used for the session tests and as the key passed to
		/// PurchaseLicenseKey.
		/// </summary>
		const string Floating = "FL5suK-cNd8Zr-a9A9sK-PxZ9W3-qLy7zK-UVQDT7-S8sTQC-BNR3Yb-Dgblep-h1QHt6-1QTC4X-ATyTuV";

		[Fact]
		public void CheckLicenseClearsTheStoredActivationTheServerRefusesAndFailsTheUnsignedCodeOffline()
		{
			LicenseController controller = Host.NewController("check");
			// With dialogs off, each failure comes back as a LicensingException for the test to
			// inspect.
			controller.ShowDialogs = false;
			StoreActivation(controller, Standard, "");

			// The server refuses the key, and the controller then wipes the stored activation XML
			// and the last activation date.
			LicensingException refused = Assert.Throws<LicensingException>(() => controller.CheckLicense());
			Assert.StartsWith("The license key you have entered is invalid.", refused.Message);
			Assert.Equal(string.Empty, controller.DataFile.ActivationCodeXml);
			Assert.Null(controller.DataFile.LastActivation);
			Assert.False(controller.IsActivated);

			// The activation is planted again so the offline path starts from the same state.
			StoreActivation(controller, Standard, "");
			Host.Offline(() =>
			{
				// Offline, the unsigned code cannot be verified locally; this fails with this
				// exact message and also clears the stored XML, which is checked after the thread
				// returns.
				LicensingException offline = Assert.Throws<LicensingException>(() => controller.CheckLicense());
				Assert.Equal("Unable to verify the activation on this machine.", offline.Message);
			});
			Assert.Equal(string.Empty, controller.DataFile.ActivationCodeXml);
			Assert.False(controller.IsActivated);
		}

		[Fact]
		public void FloatingSessionWithoutUIIsRefusedWithItsMessageAndOfflineGetsOne48HourWindow()
		{
			LicenseController controller = Host.NewController("floating");
			StoreActivation(controller, Floating, "");
			RequestSession request = null;
			// Online, the server refuses the key, so no session starts, and the call leaves the
			// refusal text on the request it was given as null.
			Assert.False(controller.RequestSessionWithoutUI(ref request));
			Assert.Equal("The license key entered is invalid.", request.ErrorMessage);

			// The windowing system starts while the network is up, as in a host, before the offline
			// window's timer needs it.
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
				timer.Start();
			Host.Offline(() =>
			{
				// Without network the controller grants a session with status NoInternetAccess and
				// records when the offline window started.
				Assert.True(controller.RequestSessionWithoutUI(ref request));
				Assert.Equal(SessionRequestStatus.NoInternetAccess, request.Status);
				DateTime? start = controller.DataFile.OfflineFloatingSessionStart;
				Assert.True(start.HasValue && (DateTime.Now - start.Value).TotalMinutes < 1);

				// A restarted controller reuses the stored start instead of opening a new window.
				LicenseController restarted = Restart(controller);
				Assert.True(restarted.RequestSessionWithoutUI(ref request));
				Assert.Equal(start, restarted.DataFile.OfflineFloatingSessionStart);

				// At 47 hours into the window the session is still granted; at 48 hours it is
				// refused.
				restarted.DataFile.OfflineFloatingSessionStart = start.Value.AddHours(-47);
				Assert.True(restarted.RequestSessionWithoutUI(ref request));
				restarted.DataFile.OfflineFloatingSessionStart = start.Value.AddHours(-48);
				Assert.False(restarted.RequestSessionWithoutUI(ref request));
				// The expiry is written to the data file, as a fresh controller reads it back.
				Assert.True(Restart(restarted).DataFile.IsOfflineFloatingSessionExpired);

				restarted.DataFile.IsOfflineFloatingSessionExpired = false;
				// A start one hour in the future is refused too, and it also marks the window
				// expired.
				restarted.DataFile.OfflineFloatingSessionStart = DateTime.Now.AddHours(1);
				Assert.False(restarted.RequestSessionWithoutUI(ref request));
				Assert.True(restarted.DataFile.IsOfflineFloatingSessionExpired);
			});
		}

		[Fact]
		public void ReleaseActivationRemovesTheLocalActivationThoughTheServerRefuses()
		{
			LicenseController controller = Host.NewController("release");
			StoreActivation(controller, Standard, "");
			// The path is taken before release so the deletion can be checked afterward.
			string path = controller.DataFile.SourceUrl.ToFileSystemPath();
			Assert.True(File.Exists(path));

			// The server refuses the release here, yet the local data is still removed.
			controller.ReleaseActivation();

			Assert.False(File.Exists(path));
			Assert.Equal(string.Empty, controller.DataFile.LicenseKey);
			// A restarted controller shows nothing remains on disk.
			Assert.Equal(string.Empty, Restart(controller).DataFile.ActivationCodeXml);
		}

		[Fact]
		public void NotificationTextsAndPurchaseUrlFollowTheTrialAndTheStoredDates()
		{
			// Both global trial flags are saved and restored in finally, so whatever the review
			// mode changes in them doesn't reach later tests.
			bool inTrial = GlobalVariables.InTrial, inFreeReview = GlobalVariables.InFreeReview;
			try
			{
				LicenseController trial = Host.NewController("notice");
				trial.StartNoWizardReviewMode(null);
				AssertNotice(trial, ExpirationType.Trial, true, "You are currently using a trial version.", "Purchase Product",
					"Contact TorbeTra Sales for this month's promotions.", "purchase?product=TT");
			}
			finally
			{
				GlobalVariables.InTrial = inTrial;
				GlobalVariables.InFreeReview = inFreeReview;
			}

			const string evaluation = "EVrs/6-ILi8IH-n5kxsC-7tVO/H-bkQfyy-/KV5zj-R3j1tw-dTKWTd-dB+Xhk-AS1voQ-G6yyzy-N9Rc85";
			const string subscription = "SUzHYI-a4UOrG-NATMuD-JawTgs-u8PO+7-99nKSN-rh9UCa-uSDmLh-uVtcqc-YezdZ/-tDDj8h-Ys5lm0";
			LicenseController controller = Host.NewController("notice");
			// Evaluation keys take their end date from the Subscription attribute; yesterday gives
			// the expired texts and the evaluationexpired page.
			StoreActivation(controller, evaluation, "Subscription=\"" + Day(-1) + "\"");
			AssertNotice(controller, ExpirationType.Evaluation, true, "Your evaluation expired on " + Date(-1) + ".", "Purchase Product",
				"Click here to contact TorbeTra Sales.", "evaluationexpired?key=" + evaluation + "&product=TT");

			// A date 30 days ahead gives the renewal notice; 120 days ahead gives no notification
			// at all.
			StoreActivation(controller, subscription, "Subscription=\"" + Day(30) + "\"");
			AssertNotice(controller, ExpirationType.Subscription, true, "Your subscription will expire on " + Date(30) + ".", "Renew Subscription",
				"Click here to contact TorbeTra Sales and renew.", "subscriptionrenewal?key=" + subscription + "&product=TT");
			StoreActivation(controller, subscription, "Subscription=\"" + Day(120) + "\"");
			Assert.False(controller.ShowNotification);

			// For a Standard key the notice is about maintenance: 10 days ahead offers renewal,
			// yesterday offers an upgrade, and no Maintenance attribute gives the no-maintenance
			// texts.
			StoreActivation(controller, Standard, "Maintenance=\"" + Day(10) + "\"");
			AssertNotice(controller, ExpirationType.Maintenance, true, "Your maintenance will expire on " + Date(10) + ".", "Renew Maintenance",
				"Click here to contact TorbeTra Sales and renew.", "maintenancerenewal?key=" + Standard + "&product=TT");
			StoreActivation(controller, Standard, "Maintenance=\"" + Day(-1) + "\"");
			AssertNotice(controller, ExpirationType.Maintenance, true, "Your maintenance expired on " + Date(-1) + ".", "Purchase Upgrade",
				"Click here to contact TorbeTra Sales.", "maintenanceexpired?key=" + Standard + "&product=TT");
			StoreActivation(controller, Standard, "");
			AssertNotice(controller, ExpirationType.Maintenance, true, "You currently do not have maintenance.", "Purchase Upgrade",
				"Click here to contact TorbeTra Sales.", "nomaintenance?key=" + Standard + "&product=TT");
		}

		[Fact]
		public void PurchaseOpensThePageOfEachMessageTypeWithKeyAndProduct()
		{
			LicenseController controller = Host.NewController("purchase");
			StoreActivation(controller, Standard, "");
			// LastActivation is set and saved so the test can show that PurchaseMaintenance clears
			// it.
			controller.DataFile.LastActivation = DateTime.Now;
			controller.DataFile.Save();
			// One page per PurchaseMessageType value in enum order; the first two values both open
			// purchase.
			string[] pages = { "purchase", "purchase", "maintenancerenewal", "maintenanceexpired", "nomaintenance",
				"subscriptionrenewal", "subscriptionexpired", "evaluationexpiring", "evaluationexpired" };
			// PurchaseMaintenance runs first, so its URL is opened[0] and each message type's URL
			// sits one index later.
			var purchases = new System.Collections.Generic.List<Action> { () => controller.PurchaseMaintenance() };
			for (int type = 0; type < pages.Length; type++)
			{
				// Copied to a local inside the loop, because a lambda capturing the loop variable
				// would see its final value, 9, in every call.
				PurchaseMessageType messageType = (PurchaseMessageType)type;
				purchases.Add(() => controller.PurchaseLicenseKey(messageType, Floating));
			}

			string[] opened = OpenedUrls(pages, purchases.ToArray());

			// PurchaseMaintenance opens the maintenanceexpired page with the stored Standard key,
			// not the key given to later calls.
			Assert.Equal(Site + "maintenanceexpired?key=" + Standard + "&product=TT", opened[0]);
			// It also clears LastActivation on disk.
			Assert.Null(Restart(controller).DataFile.LastActivation);
			for (int type = 0; type < pages.Length; type++)
				Assert.Equal(Site + pages[type] + "?key=" + Floating + "&product=TT", opened[type + 1]);
		}

		[Fact]
		public void LiveHelpKeyIsRefusedByTheServerAndCheckedLocallyOtherwise()
		{
			LicenseController controller = Host.NewController("livehelp");
			// Checked with the server, the key is refused; checked only locally, a well-formed key
			// passes.
			Assert.False(controller.VerifyLiveHelpKey(Standard, true));
			Assert.True(controller.VerifyLiveHelpKey(Standard, false));
			// Locally, the old floating format, a bad checksum, a missing group and an empty
			// string all fail.
			Assert.False(controller.VerifyLiveHelpKey("FL0p0u-1R663F-080T18-Gku9Nh-jMd/6a-E+qHD9-20TiRI-iDqFp+-m5Ua6g-FTPr24-O7tg==", false));
			Assert.False(controller.VerifyLiveHelpKey(Standard.Replace("Jokfyf", "Jokfyg"), false));
			Assert.False(controller.VerifyLiveHelpKey(Standard.Substring(7), false));
			Assert.False(controller.VerifyLiveHelpKey("", false));
		}

		[Fact]
		public void CanActivateProductIsFalseWhenTheServerSaysNo()
		{
			LicenseController controller = Host.NewController("canactivate");
			StoreActivation(controller, Standard, "");
			Assert.False(controller.CanActivateProduct());
		}

		[Fact]
		public void MachineFingerprintIsTheSameNonEmptyIdOnEveryCall()
		{
			string first = LicenseController.MachineFingerprint;
			// The fingerprint is sixty-four uppercase hex digits.
			Assert.Matches("^[0-9A-F]{64}$", first);
			// The protected generator, reached through the subclass below, returns the static
			// property's value on each call.
			Assert.Equal(first, Fingerprint.Generate());
			Assert.Equal(first, Fingerprint.Generate());
		}

		[Fact]
		public void DataFileValuesAreSavedAndReadBackAndDeleteLeavesAnEmptyFile()
		{
			Url url = new Url(Path.Combine(Host.DataFolder, "datafile" + Guid.NewGuid().ToString("N") + ".mcdat"));
			// A time with seconds shows which dates keep their time and which are cut to the day.
			DateTime when = new DateTime(2024, 5, 6, 7, 8, 9);
			LicenseDataFile file = new LicenseDataFile(url);
			file.LicenseKey = Standard;
			file.FirstName = "Ada";
			file.LastName = "Lovelace";
			file.EmailAddress = "ada@example.org";
			file.ActivationCodeXml = "<Activation/>";
			file.TrialExtensionLength = 12;
			file.EvaluationOnlineActivationCount = 3;
			file.WarnSubscriptionDaysLeft = 14;
			file.LastActivation = when;
			file.LastRunDate = when;
			file.ActivationDate = when;
			file.OfflineFloatingSessionStart = when;
			file.IsOfflineFloatingSessionExpired = true;
			file.Save();

			LicenseDataFile read = new LicenseDataFile(url);
			// LastRunDate and ActivationDate come back as when.Date, losing 07:08:09, while
			// LastActivation and OfflineFloatingSessionStart keep the full time.
			Assert.Equal(new object[] { Standard, "Ada", "Lovelace", "ada@example.org", "<Activation/>", 12, 3, 14, when, when.Date, when.Date, when, true },
				new object[] { read.LicenseKey, read.FirstName, read.LastName, read.EmailAddress, read.ActivationCodeXml, read.TrialExtensionLength,
					read.EvaluationOnlineActivationCount, read.WarnSubscriptionDaysLeft, read.LastActivation, read.LastRunDate, read.ActivationDate,
					read.OfflineFloatingSessionStart, read.IsOfflineFloatingSessionExpired });

			// Delete removes the file and also resets the values in memory: an empty key, null
			// numbers and dates, and a false flag.
			read.Delete();
			Assert.False(url.DoesFileExist());
			Assert.Equal(string.Empty, read.LicenseKey);
			Assert.Null(read.TrialExtensionLength);
			Assert.Null(read.OfflineFloatingSessionStart);
			Assert.False(read.IsOfflineFloatingSessionExpired);
		}

		/// <summary>
		/// The base of every purchase URL the controller builds; AssertNotice and the script paths
		/// in OpenedUrls must match it.
		/// </summary>
		const string Site = "https://activation.vendor.example/websiteintegration/";

		/// <summary>
		/// Exists only to reach the protected static GenerateMachineID from the test.
		/// </summary>
		class Fingerprint : LicenseController
		{
			public static string Generate()
			{
				return GenerateMachineID();
			}
		}

		/// <summary>
		/// Checks all six notification properties of the controller's current state together.
		/// </summary>
		private static void AssertNotice(LicenseController controller, ExpirationType type, bool show, string message, string caption, string purchaseMessage, string page)
		{
			Assert.Equal(type, controller.ExpirationType);
			Assert.Equal(show, controller.ShowNotification);
			Assert.Equal(message, controller.NotificationMessage);
			Assert.Equal(caption, controller.PurchaseCaption);
			Assert.Equal(purchaseMessage, controller.PurchaseMessage);
			Assert.Equal(Site + page, controller.PurchaseUrl);
		}

		private static string Day(int offset)
		{
			// Invariant yyyy-MM-dd for the XML attributes, so their text doesn't depend on the
			// machine's culture.
			return DateTime.Now.Date.AddDays(offset).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		private static string Date(int offset)
		{
			// A current-culture short date, the form the notification texts use.
			return DateTime.Now.Date.AddDays(offset).ToString("d");
		}

		/// <summary>Writes an unsigned activation for this machine into the controller's data file.</summary>
		private static void StoreActivation(LicenseController controller, string key, string dates)
		{
			controller.DataFile.LicenseKey = key;
			// MachineID is this machine's fingerprint so the controller's lookup finds the entry;
			// the code is 256 bytes with no signature, and dates adds extra attributes or nothing.
			controller.DataFile.ActivationCodeXml = string.Format("<Activation LicenseKey=\"{0}\" MachineID=\"{1}\" Code=\"{2}\" {3}/>",
				key, LicenseController.MachineFingerprint, Convert.ToBase64String(new byte[256]), dates);
			controller.DataFile.Save();
		}

		/// <summary>A controller as the host makes it after a restart: on the same data file.</summary>
		private static LicenseController Restart(LicenseController controller)
		{
			// The registry name differs from the first controller's, so the two share only the
			// data file, KeyVersion and PublicKey.
			LicenseController restarted = new LicenseController("LicensingKitTests\\restart" + controller.KeyVersion, true, controller.DataFile.SourceUrl.ToUrl());
			restarted.KeyVersion = controller.KeyVersion;
			restarted.PublicKey = controller.PublicKey;
			restarted.UIController = new LicenseUIController { Controller = restarted };
			return restarted;
		}

		/// <summary>
		/// Runs the actions and returns the URL each opened. This machine has no browser, and Mono
		/// runs a URL given to Process.Start as a program when PATH holds one by that name (before it
		/// looks for xdg-open), so each page, with each query the test may see, becomes a script in a
		/// folder put first in PATH, which records the URL it was started as.
		/// </summary>
		private static string[] OpenedUrls(string[] pages, params Action[] actions)
		{
			// A fresh folder per call, so the scripts and the log start empty.
			string folder = Path.Combine(Host.DataFolder, "browser" + Guid.NewGuid().ToString("N"));
			string log = Path.Combine(folder, "opened.log");
			foreach (string page in pages)
				foreach (string key in new[] { Floating, Standard })
				{
					// The file path repeats the URL with "//" collapsed to "/", so a program named
					// by the URL resolves to this script; both keys are covered because either may
					// appear in a query.
					string file = folder + "/https:/activation.vendor.example/websiteintegration/" + page + "?key=" + key + "&product=TT";
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					File.WriteAllText(file, "#!/bin/sh\necho \"$0\" | sed 's|^" + folder + "/https:/*|https://|' >> " + log + "\n");
				}
			// chmod makes the scripts executable so they can be run through PATH.
			System.Diagnostics.Process.Start("chmod", "-R 755 " + folder).WaitForExit();

			var opened = new System.Collections.Generic.List<string>();
			string path = Environment.GetEnvironmentVariable("PATH");
			// The folder goes first in PATH so its scripts win over any program of the same name,
			// and PATH is restored in finally even if an action throws.
			Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
			try
			{
				foreach (Action action in actions)
				{
					action();
					// Waits up to 50 × 100 ms = 5 seconds for the log to gain a line beyond those
					// already taken, since each script runs in its own process.
					for (int wait = 0; wait < 50 && (!File.Exists(log) || File.ReadAllLines(log).Length == opened.Count); wait++)
						System.Threading.Thread.Sleep(100);
					string[] lines = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
					// Each action should add one line; if none came, null is recorded so later
					// actions keep their indexes.
					opened.Add(lines.Length > opened.Count ? lines[opened.Count] : null);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
			return opened.ToArray();
		}
	}
}
