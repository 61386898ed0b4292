/*
 * Runs PluginLicenseController through whole runs of a plugin, where each new controller built by
 * Plugin stands for one start of the plugin. Each test takes a title from Unique, so its registry
 * path, its data file at DataPath and its session records from WriteRecord belong to that test
 * alone, and CleanUp deletes every file beginning with the title afterwards. StoreActivation and
 * WriteRecord first lay down the state a past run would have left, then a fresh controller reads
 * it. Static hooks such as the UI controller and the message box responder are saved before a test
 * changes them and restored in finally, so later tests see them as before.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using TELTATRO.ActivationCommonKit;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.LicensingKit.Tests
{
	public class PluginLicenseControllerTests
	{
		/// <summary>
		/// The tests store FloatingKey where RequestSession has to treat the activation as
		/// floating, as the offline refusal message shows, and StandardKey where a key without that
		/// behaviour is needed.
		/// </summary>
		const string StandardKey = "STpTyG-JMuHbE-L31IeL-2HPcHy-GcFRl1-SPnXNY-vMIHa/-2o76um-fXfKm/-r5kJP1-VrT+1F-Jokfyf";
		const string FloatingKey = "FL5suK-cNd8Zr-a9A9sK-PxZ9W3-qLy7zK-UVQDT7-S8sTQC-BNR3Yb-Dgblep-h1QHt6-1QTC4X-ATyTuV";

		[Fact]
		public void CheckLicenseResumesOnlyARunningTrialWithDaysLeftAndARefusedKeyGetsNoTrial()
		{
			string title = Unique("trial");
			ILicenseUIController savedUI = PluginLicenseController.UIController;
			try
			{
				// With nothing stored the check fails, yet TrialDaysLeft already reports the whole
				// 30 days, so days left on their own do not mean a trial is running.
				PluginLicenseController first = Plugin(title, 30);
				Assert.False(first.CheckLicense());
				Assert.Equal(30, first.TrialDaysLeft);
				Assert.False(first.InTrial);

				// TrialChooser takes the place of the plugin's dialog: ActivatePlugin runs it, the
				// trial is chosen, and enough is stored for the next run with this title to resume
				// it.
				PluginLicenseController.UIController = new TrialChooser();
				Assert.True(first.ActivatePlugin(null));

				// A new controller with the same title resumes the trial only from what the first
				// run stored.
				PluginLicenseController resumed = Plugin(title, 30);
				Assert.True(resumed.CheckLicense());
				Assert.True(resumed.InTrial);

				// Once a key with an activation that does not verify is stored, the check refuses
				// it and no longer resumes the trial, while the days left stay at 30.
				StoreActivation(title, StandardKey);
				PluginLicenseController refused = Plugin(title, 30);
				Assert.False(refused.CheckLicense());
				Assert.False(refused.InTrial);
				Assert.Equal(30, refused.TrialDaysLeft);

				// Removing the data file takes the key away again, but with a trial length of 0
				// there are no days left, so nothing resumes.
				File.Delete(DataPath(title));
				PluginLicenseController noDaysLeft = Plugin(title, 0);
				Assert.False(noDaysLeft.CheckLicense());
				Assert.False(noDaysLeft.InTrial);
			}
			finally
			{
				PluginLicenseController.UIController = savedUI;
				CleanUp(title);
			}
		}

		[Fact]
		public void RequestSessionClearsRecordsOfDeadProcessesThenThrowsOnRefusalAndOfflineGivesTheGracePeriod()
		{
			string title = Unique("session");
			try
			{
				StoreActivation(title, FloatingKey);
				PluginLicenseController plugin = Plugin(title, 30);
				// Every record below names a process that has already exited; the numbers 1 to 5
				// passed to WriteRecord only keep the file names apart.
				int dead = DeadProcessID();
				string otherServer = WriteRecord(title, 1, dead, 0, "https://other.example/");
				string sameServer = WriteRecord(title, 2, dead, 0, plugin.ServiceClient.Path);
				string unreadable = WriteRecord(title, 3, dead, 0, plugin.ServiceClient.Path);
				File.WriteAllText(unreadable, "not a session record");
				string expired = WriteRecord(title, 4, dead, 0, plugin.ServiceClient.Path);
				File.SetLastWriteTimeUtc(expired, DateTime.UtcNow.AddDays(-2));
				string live;
				// This record names the current process with its real start time in ticks, so it
				// matches a living process and has to survive even though its server differs.
				using (Process self = Process.GetCurrentProcess())
					live = WriteRecord(title, 5, self.Id, self.StartTime.ToUniversalTime().Ticks, "https://other.example/");

				// The request is refused, and the exception message is the plugin title followed
				// by the invalid-key text. By then the dead records for another server, the
				// unreadable record and the two-day-old record have all been removed.
				LicensingException refusal = Assert.Throws<LicensingException>(() => plugin.RequestSession(null));

				Assert.Equal(title + ": The license key entered is invalid.", refusal.Message);
				Assert.False(File.Exists(otherServer));
				Assert.False(File.Exists(unreadable));
				Assert.False(File.Exists(expired));
				Assert.True(File.Exists(sameServer));	// its release was refused, so a later run retries it
				Assert.True(File.Exists(live));

				// It starts non-null, so the Assert.Null below proves that RequestSession itself
				// returned null.
				IDisposable offlineSession = new MemoryStream();
				// Offline, the floating key gets a grace period: no session object is returned,
				// and the data file now holds the offline start time.
				Host.Offline(() => offlineSession = Plugin(title, 30).RequestSession(null));
				Assert.Null(offlineSession);
				Assert.NotNull(new LicenseDataFile(new Url(DataPath(title))).OfflineFloatingSessionStart);
			}
			finally
			{
				CleanUp(title);
			}
		}

		[Fact]
		public void ApplyActivationRejectsANullOrUnverifiableActivationAndDeactivateAsksBeforeRemovingIt()
		{
			string title = Unique("apply");
			// Deactivate asks through UserAssistent, so the shared responder is saved here and put
			// back in finally.
			Func<string, MessageBoxButtons, DialogResult> savedResponder = UserAssistent.Responder;
			try
			{
				PluginLicenseController plugin = Plugin(title, 30);
				// Two activations are tried: this one, which says it is complete but carries a
				// code that does not verify, and a null one. Both are rejected with nothing
				// written, so there is no activation flag, no data file and no key in the user
				// registry.
				AppActivation unsigned = new AppActivation { Status = ActivationStatusCode.StatusActivationComplete, ActivationCode = ActivationXml(StandardKey) };
				Assert.False(plugin.ApplyActivation(StandardKey, "ann@example.com", "Ann", "Lee", null));
				Assert.False(plugin.ApplyActivation(StandardKey, "ann@example.com", "Ann", "Lee", unsigned));
				Assert.False(plugin.IsActivated);
				Assert.False(plugin.HasStoredActivation);
				Assert.False(File.Exists(DataPath(title)));
				Assert.Equal("", plugin.UserLicenseRegistry.GetString(plugin.LicenseKeyName, ""));

				StoreActivation(title, StandardKey);
				PluginLicenseController stored = Plugin(title, 30);
				// Every message box is answered No, and Deactivate then keeps both the activation
				// and its file; as the Assert.Single below shows, texts ends up holding only this
				// prompt.
				var texts = Host.AnswerBoxes(DialogResult.No);
				Assert.False(stored.Deactivate(new UserAssistent()));
				Assert.True(stored.HasStoredActivation);
				Assert.True(File.Exists(DataPath(title)));

				// Answered Yes, Deactivate clears the stored activation, the in-memory activation
				// and the data file.
				Host.AnswerBoxes(DialogResult.Yes);
				stored.Deactivate(new UserAssistent());
				Assert.Equal("Do you wish to clear the plugin activation for this machine?", Assert.Single(texts));
				Assert.Equal("Do you wish to clear the plugin activation for this machine?", UserAssistent.LastMessage);
				Assert.False(stored.HasStoredActivation);
				Assert.False(stored.IsActivated);
				Assert.False(File.Exists(DataPath(title)));
			}
			finally
			{
				UserAssistent.Responder = savedResponder;
				CleanUp(title);
			}
		}

		[Fact]
		public void TrialDaysThatRiseEndTheTrialUntilResetTrialKeyValuesGivesAClampedLengthThatLaterRunsKeep()
		{
			string title = Unique("days");
			ILicenseUIController savedUI = PluginLicenseController.UIController;
			try
			{
				PluginLicenseController.UIController = new TrialChooser();
				// A 10-day trial is chosen and runs, and its length is stored for later runs.
				PluginLicenseController shortTrial = Plugin(title, 10);
				Assert.True(shortTrial.ActivatePlugin(null));
				Assert.True(shortTrial.CheckLicense());
				Assert.Equal(10, shortTrial.TrialDaysLeft);

				// This run is built with 30 days, so the days left would rise from 10 to 30, which
				// the check treats like a clock set back. TrialDaysLeft becomes -1, and the next
				// run stays at -1, so the trial stays ended.
				PluginLicenseController clockBack = Plugin(title, 30);
				Assert.False(clockBack.CheckLicense());
				Assert.Equal(-1, clockBack.TrialDaysLeft);
				PluginLicenseController ended = Plugin(title, 30);
				Assert.False(ended.CheckLicense());
				Assert.Equal(-1, ended.TrialDaysLeft);

				// The reset takes an end date and clamps the days into 0 to the trial length: 60
				// days ahead gives 30, 5 days ago gives 0, and 12 days ahead gives exactly 12.
				ended.ResetTrialKeyValues(DateTime.Today.AddDays(60));
				Assert.Equal(30, ended.TrialDaysLeft);
				ended.ResetTrialKeyValues(DateTime.Today.AddDays(-5));
				Assert.Equal(0, ended.TrialDaysLeft);
				ended.ResetTrialKeyValues(DateTime.Today.AddDays(12));
				Assert.Equal(12, ended.TrialDaysLeft);
				Assert.True(ended.ActivatePlugin(null));

				// Built with 30 days again, this run still reports 12, because the length stored
				// by the reset is what later runs keep.
				PluginLicenseController extended = Plugin(title, 30);
				Assert.True(extended.CheckLicense());
				Assert.Equal(12, extended.TrialDaysLeft);
			}
			finally
			{
				PluginLicenseController.UIController = savedUI;
				CleanUp(title);
			}
		}

		[Fact]
		public void OfflineRunsKeepTheFirstOfflineStartAndAreRefusedWithTheExpirySavedAfterFortyEightHours()
		{
			string title = Unique("offline");
			try
			{
				// 47 hours ago lies inside the 48-hour offline window.
				DateTime start = DateTime.Now.AddHours(-47);
				StoreActivation(title, FloatingKey, start);
				IDisposable session = new MemoryStream();
				// The start is already stored, so the offline request returns no session and keeps
				// that earlier start instead of replacing it with now.
				Host.Offline(() => session = Plugin(title, 30).RequestSession(null));
				Assert.Null(session);
				Assert.Equal(start, new LicenseDataFile(new Url(DataPath(title))).OfflineFloatingSessionStart);

				// At 49 hours the window has passed: the request is refused with the floating-key
				// message, and the data file marks the offline session as expired.
				StoreActivation(title, FloatingKey, DateTime.Now.AddHours(-49));
				Exception refusal = null;
				Host.Offline(() => refusal = Record.Exception(() => Plugin(title, 30).RequestSession(null)));
				Assert.IsType<LicensingException>(refusal);
				Assert.Equal(title + ": Your product has been activated with a floating key. You must have an active Internet connection in order to run your product.", refusal.Message);
				Assert.True(new LicenseDataFile(new Url(DataPath(title))).IsOfflineFloatingSessionExpired);
			}
			finally
			{
				CleanUp(title);
			}
		}

		[Fact]
		public void ARecordOfAReusedProcessIDIsOrphanedAndAPartlyWrittenRecordIsLeftAlone()
		{
			string title = Unique("records");
			try
			{
				StoreActivation(title, FloatingKey);
				string reused;
				// The record carries this process's ID but a start five minutes before its real
				// one, so it belongs to an earlier process that had the same ID, and it is cleared
				// like a dead one.
				using (Process self = Process.GetCurrentProcess())
					reused = WriteRecord(title, 1, self.Id, self.StartTime.ToUniversalTime().AddMinutes(-5).Ticks, "https://other.example/");
				string partial = WriteRecord(title, 2, DeadProcessID(), 0, "https://other.example/");
				// With the .tmp name it looks like a record still being written, and cleanup must
				// leave it alone.
				File.Move(partial, partial + ".tmp");

				// The request itself is still refused; the check that matters is which records
				// remain afterwards.
				Assert.IsType<LicensingException>(Record.Exception(() => Plugin(title, 30).RequestSession(null)));

				Assert.False(File.Exists(reused));
				Assert.True(File.Exists(partial + ".tmp"));
			}
			finally
			{
				CleanUp(title);
			}
		}

		/// <summary>The plugin's own UI, where the user picks the trial.</summary>
		class TrialChooser : ILicenseUIController
		{
			/// <summary>
			/// Marks the controller passed in as refw as being in trial and reports the dialog as
			/// accepted, as a user choosing the trial would.
			/// </summary>
			public bool RunDialog(object refw)
			{
				((PluginLicenseController)refw).InTrial = true;
				return true;
			}

			public void ShowErrorDialog(string errorMessage, object refw, object activationError)
			{
			}
		}

		static string Unique(string name)
		{
			// The "N" format gives 32 hex digits with no hyphens, so every call returns a new
			// title.
			return "PluginTests-" + name + "-" + Guid.NewGuid().ToString("N");
		}

		/// <summary>A plugin's controller as its host makes it, one run of the plugin; the title names its registry and trial record too.</summary>
		static PluginLicenseController Plugin(string title, int trialLength)
		{
			// Version 3.2 matches the version lines that WriteRecord writes, and trialLength, the
			// last argument, sets the trial's days.
			return new PluginLicenseController(new Url("resources:Activation/Public.xml"), new Version(3, 2), "LicensingKitTests\\" + title, "Plugin", title, "PLG",
				"Test Company", title, DateTime.MinValue, 1, trialLength);
		}

		static string DataPath(string title)
		{
			// The data file sits in the common folder as title.mcdat, and the session records and
			// CleanUp use the same folder.
			return new Url("common:" + title + ".mcdat").ToFileSystemPath();
		}

		static string ActivationXml(string key)
		{
			// Builds an activation for this machine's fingerprint, with subscription and
			// maintenance dates 100 days ahead, carrying a code that the tests expect not to
			// verify.
			return string.Format("<Activation LicenseKey=\"{0}\" MachineID=\"{1}\" Code=\"{2}\" Subscription=\"{3:yyyy-MM-dd}\" Maintenance=\"{3:yyyy-MM-dd}\"/>",
				key, LicenseController.MachineFingerprint, Convert.ToBase64String(new byte[256]), DateTime.Today.AddDays(100));
		}

		/// <summary>Writes the key with an unsigned activation into the plugin's data file, as a past activation left it.</summary>
		static void StoreActivation(string title, string key, DateTime? offlineStart = null)
		{
			// When offlineStart is left at null, the stored offline start is cleared, so each call
			// begins a fresh grace period unless a start is given.
			LicenseDataFile file = new LicenseDataFile(new Url(DataPath(title)));
			file.LicenseKey = key;
			file.ActivationCodeXml = ActivationXml(key);
			file.OfflineFloatingSessionStart = offlineStart;
			file.Save();
		}

		/// <summary>A session record as FloatingSessionRecord writes it: process, its start, version, server; the session in the name.</summary>
		static string WriteRecord(string title, int session, int processID, long startTicks, string server)
		{
			// The file is named title.session.mcsession and sits beside the data file; its lines
			// are the process ID, the start ticks (0 for the dead processes), the version 3 and 2,
			// and the server.
			string path = Path.Combine(Path.GetDirectoryName(DataPath(title)), title + "." + session + ".mcsession");
			File.WriteAllText(path, string.Join("\n", processID, startTicks, 3, 2, server));
			return path;
		}

		static int DeadProcessID()
		{
			// Starts a process that exits at once and waits for it, so the returned ID names a
			// process that has already exited.
			using (Process process = Process.Start(new ProcessStartInfo("/bin/true") { UseShellExecute = false }))
			{
				process.WaitForExit();
				return process.Id;
			}
		}

		static void CleanUp(string title)
		{
			// Matches title.* in the data folder, which covers the data file, the session records
			// and the .tmp files.
			string folder = Path.GetDirectoryName(DataPath(title));
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder, title + ".*"))
					File.Delete(file);
		}
	}
}
