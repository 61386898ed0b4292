/*
 * xUnit tests that drive the licensing dialogs on the UI thread. Each test passes actions to
 * Host.Drive and shows a dialog inside the using block, and those actions find controls by name
 * and click them. Each test builds its own controller under a name. Tests that collect message box
 * texts through AnswerBoxes reset UserAssistent.Responder in a finally block. The activation
 * client refuses every request, so these tests check how the dialogs handle refusals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.ActivationCommonKit;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using Xunit;
using Application = TELTATRO.AppKit.Application;

namespace TELTATRO.LicensingKit.Tests
{
	/// <summary>
	/// The licensing dialogs besides the activation wizard: the saved proxy, the expired-key
	/// dialog, registration, the registration reminder, the session request and the session timeout.
	/// </summary>
	public class DialogTests
	{
		/// <summary>
		/// Key strings passed as an evaluation, a subscription and a floating key.
		/// </summary>
		const string Evaluation = "EVrs/6-ILi8IH-n5kxsC-7tVO/H-bkQfyy-/KV5zj-R3j1tw-dTKWTd-dB+Xhk-AS1voQ-G6yyzy-N9Rc85";
		const string Subscription = "SUzHYI-a4UOrG-NATMuD-JawTgs-u8PO+7-99nKSN-rh9UCa-uSDmLh-uVtcqc-YezdZ/-tDDj8h-Ys5lm0";
		const string Floating = "FL5suK-cNd8Zr-a9A9sK-PxZ9W3-qLy7zK-UVQDT7-S8sTQC-BNR3Yb-Dgblep-h1QHt6-1QTC4X-ATyTuV";

		[Fact]
		public void SavedProxyKeepsCredentialsOnlyWhenAskedAndGivesTheControllersClientItsProxy()
		{
			PropertyBag bag = new PropertyBag(DialogPropertyPath.Delimiter);
			bag["UseProxyConnection"] = true;
			bag["ProxyAddress"] = "127.0.0.1";
			bag["ProxyPort"] = "3128";
			bag["ProxyEnableAuthentication"] = true;
			bag["ProxyUsername"] = "ada";
			bag["ProxyPassword"] = "secret";
			// Authentication is on but SaveCredentials is false. The saved file should therefore
			// keep the flags, address and port, but a blank username and password.
			bag["SaveCredentials"] = false;
			LicenseController controller = Host.NewController("proxy");
			WebProxy proxy = null;

			try
			{
				ProxyDataFile file = new ProxyDataFile();
				file.SetFromPropertyBag(bag);
				file.Save();
				ProxyDataFile read = new ProxyDataFile();
				Assert.True(read.UseProxyConnection);
				Assert.True(read.EnableAuthentication);
				Assert.Equal("127.0.0.1", read.Address);
				Assert.Equal("3128", read.Port);
				Assert.Equal("", read.Username);
				Assert.Equal("", read.Password);

				// Without saved credentials the controller asks for them: Cancel closes the prompt, and OK
				// keeps them when asked to.
				DialogResult cancelled = DialogResult.None;
				// There are two passes with no saved credentials. The first cancels the prompt.
				// The second types credentials with save checked while the first controller's
				// client is read.
				Host.OnUiThread(() =>
				{
					using (Host.Drive(() =>
					{
						CredentialsDialog prompt = Host.OpenForm<CredentialsDialog>();
						Host.Find<Button>(prompt, "button2").PerformClick();
						cancelled = prompt.DialogResult;
					}))
					{
						// Reading ServiceClient on a fresh controller is what raises the prompt,
						// and the client still exists after Cancel.
						Assert.NotNull(Host.NewController("proxy").ServiceClient);
					}
					using (Host.Drive(() =>
					{
						CredentialsDialog dialog = Host.OpenForm<CredentialsDialog>();
						Host.Find<TextBox>(dialog, "mProxyUsername").Text = "grace";
						Host.Find<TextBox>(dialog, "mProxyPassword").Text = "hopper";
						Host.Find<CheckBox>(dialog, "mSaveCredentials").Checked = true;
						Host.Find<Button>(dialog, "button1").PerformClick();
					}))
					{
						// mProxy is private in the client, so reflection is the only way to see
						// the proxy the controller built. Renaming that field breaks this test.
						proxy = (WebProxy)typeof(ActivationClient).GetField("mProxy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller.ServiceClient);
					}
				});
				Assert.Equal(DialogResult.Cancel, cancelled);
				Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
				Assert.Equal("grace", ((NetworkCredential)proxy.Credentials).UserName);
				Assert.Equal("hopper", ((NetworkCredential)proxy.Credentials).Password);
				// Checking save in the prompt wrote the typed credentials back to the proxy file.
				Assert.Equal("grace", new ProxyDataFile().Username);

				// With SaveCredentials on, the bag's own credentials are stored. ProxyDataProvider
				// then builds its proxy from the file and never prompts.
				bag["SaveCredentials"] = true;
				file = new ProxyDataFile();
				file.SetFromPropertyBag(bag);
				file.Save();
				// The port "3128" parses. A port that is not a number would fall back to 80 in
				// GetProxy.
				WebProxy pluginProxy = new ProxyDataProvider().GetProxy();
				Assert.Equal(new Uri("http://127.0.0.1:3128/"), pluginProxy.Address);
				Assert.Equal("ada", ((NetworkCredential)pluginProxy.Credentials).UserName);
				Assert.Equal("secret", ((NetworkCredential)pluginProxy.Credentials).Password);
			}
			finally
			{
				// Every ProxyDataFile uses the same fixed Url, so a fresh instance points at the
				// file this test wrote.
				FileSystem.Shared.TryDeleteFile(new ProxyDataFile().SourceUrl);
			}
		}

		[Fact]
		public void ExpiredKeyDialogTellsTheDateAndBuyNowOpensThePurchasePage()
		{
			LicenseController controller = Host.NewController("expired");
			DateTime expired = new DateTime(2020, 3, 10);
			var titles = new List<string>();
			var messages = new List<string>();
			var closeCaptions = new List<string>();
			// Mono runs a URL given to Process.Start as a program when PATH holds one by that name (this
			// machine has no browser), so the purchase page is a script that records its start.
			string bin = Path.Combine(Host.DataFolder, "browser" + Guid.NewGuid().ToString("N"));
			string opened = Path.Combine(bin, "opened.log");
			// The purchase URL is laid out as folders under bin, so the shell can find a program
			// named after it. The log appears only if the controller builds exactly this URL for
			// the subscription key and product.
			string page = bin + "/https:/activation.vendor.example/websiteintegration/subscriptionexpired?key=" + Subscription + "&product=TT";
			Directory.CreateDirectory(Path.GetDirectoryName(page));
			File.WriteAllText(page, "#!/bin/sh\necho opened >> '" + opened + "'\n");
			// WaitForExit makes sure the script is executable before any click.
			Process.Start("chmod", "-R 755 " + bin).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			// bin is put first so it is searched before the system folders. PATH is restored in
			// the finally block.
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);

			try
			{
				Host.OnUiThread(() =>
				{
					// There are two runs. A subscription key with KeyExpired clicks Buy Now, and
					// an evaluation key with EvaluationKeyExpired clicks the close button, so only
					// the first run should start the script.
					foreach (var run in new[] { Tuple.Create(Subscription, ActivationStatusCode.KeyExpired, "mBuyNow"), Tuple.Create(Evaluation, ActivationStatusCode.EvaluationKeyExpired, "mOk") })
					{
						controller.DataFile.LicenseKey = run.Item1;
						using (Host.Drive(() =>
						{
							SubscriptionExpiringDialog dialog = Host.OpenForm<SubscriptionExpiringDialog>();
							titles.Add(dialog.Text);
							messages.Add(Host.Find<Control>(dialog, "mMessage").Text);
							closeCaptions.Add(Host.Find<Button>(dialog, "mOk").Text);
							Host.Find<Button>(dialog, run.Item3).PerformClick();
						}))
						{
							// ReportActivationError opens the expired-key dialog, and ExpiredDate
							// gives the date shown in the message.
							controller.ReportActivationError(new AppActivation { Status = run.Item2, ExpiredDate = expired }, new UserAssistent());
						}
					}
				});
				// The script runs as a separate process, so the test polls up to 50 times at 100
				// ms, five seconds in all, before asserting.
				for (int i = 0; i < 50 && !File.Exists(opened); i++)
					Thread.Sleep(100);
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}

			Assert.Equal(new[] { "Subscription Expired", "Evaluation Expired" }, titles);
			// {0:d} is the current culture's short date, the format the dialog's message is
			// expected to use.
			Assert.StartsWith(string.Format("Your subscription key expired on {0:d}.", expired), messages[0]);
			Assert.StartsWith(string.Format("Your evaluation key expired on {0:d}.", expired), messages[1]);
			Assert.Equal(new[] { "Close", "Close" }, closeCaptions);
			// Exactly one line is expected: Buy Now started the page once, and closing the
			// evaluation dialog opened nothing.
			Assert.Equal(new[] { "opened" }, File.ReadAllLines(opened));
		}

		[Fact]
		public void RegisterUserWizardLoadsTheRegistrationRequiresNamesAndReportsTheRefusal()
		{
			// The registry holds a first name, an e-mail address and a city but no last name. The
			// info page should therefore load those three values and an empty last name.
			LicenseController controller = Host.NewController("register");
			controller.UserRegistrationRegistry.Set(controller.RegistryFirstName, "Ada");
			controller.UserRegistrationRegistry.Set("EmailAddress", "ada@example.com");
			controller.UserRegistrationRegistry.Set("City", "London");
			List<string> boxes = Host.AnswerBoxes();
			var pages = new List<string>();
			var loaded = new List<string>();
			DialogResult result = DialogResult.None;

			try
			{
				Host.OnUiThread(() =>
				{
					using (RegisterUserWizardDialog wizard = new RegisterUserWizardDialog { LicenseController = controller })
					{
						Action<Action> step = action =>
						{
							action();
							pages.Add(Host.Page(wizard).GetType().Name);
						};
						// There are five steps. Next from the first page leads to the info page.
						// Reading the boxes and pressing Next is blocked by the empty last name.
						// Filling the last name and pressing Next reaches the register page. An
						// idle step lets the refusal show, and the last step presses Cancel.
						using (Host.Drive(
							() => step(() => wizard.NextButton.PerformClick()),
							() => step(() =>
							{
								loaded.AddRange(new[] { "sync_FirstName", "sync_EmailAddress", "sync_City", "sync_LastName" }.Select(n => Host.Find<TextBox>(wizard, n).Text));
								wizard.NextButton.PerformClick();
							}),
							() => step(() =>
							{
								Host.Find<TextBox>(wizard, "sync_LastName").Text = "Lovelace";
								wizard.NextButton.PerformClick();
							}),
							() => step(() => { }),
							() => ((Button)wizard.CancelButton).PerformClick()))
						{
							// Run returns once the Cancel and its confirmation box have been
							// answered.
							result = wizard.Run(null);
						}
					}
				});
			}
			finally
			{
				UserAssistent.Responder = null;
			}

			Assert.Equal(new[] { "Ada", "ada@example.com", "London", "" }, loaded);
			Assert.Equal(new[] { "RegisterUserInfoDialogPage", "RegisterUserInfoDialogPage", "RegisterUserRegisterDialogPage", "RegisterUserRegisterDialogPage" }, pages);
			// Three boxes are expected, in order: the missing last name, the refused registration
			// (RegisterUser answers false) and the cancel confirmation.
			Assert.Equal(3, boxes.Count);
			Assert.Equal("Please enter the Last Name.", boxes[0]);
			Assert.StartsWith("There was an error connecting to the registration server.", boxes[1]);
			Assert.Equal("Are you sure you want to cancel the product registration?", boxes[2]);
			Assert.Equal(DialogResult.Cancel, result);
			Assert.False(controller.IsRegistered);
			// The last name was written to the registry even though registration failed, so the
			// data is kept while IsRegistered stays false.
			Assert.Equal("Lovelace", controller.UserRegistrationRegistry.GetString("LastName", null));
		}

		[Fact]
		public void RegistrationReminderButtonsAnswerRegisterLaterOrNever()
		{
			LicenseController controller = Host.NewController("reminder");
			controller.RegisterBenefits = "Registered users hear of updates first.";
			var texts = new List<string>();
			var results = new List<DialogResult>();
			var dontRemind = new List<bool>();

			Host.OnUiThread(() =>
			{
				// Each button gets a new dialog. Register gives OK. Remind gives Cancel. Don't
				// remind gives Cancel with DontRemind set.
				foreach (string button in new[] { "mRegister", "mRemind", "mDontRemind" })
				{
					using (RegistrationReminderDialog dialog = new RegistrationReminderDialog { Controller = controller })
					using (Host.Drive(() =>
					{
						texts.Add(Host.Find<Label>(dialog, "mRegistrationText").Text);
						Host.Find<Button>(dialog, button).PerformClick();
					}))
					{
						results.Add(dialog.Run(null));
						dontRemind.Add(dialog.DontRemind);
					}
				}
			});

			Assert.All(texts, t => Assert.Equal(controller.RegisterBenefits, t));
			Assert.Equal(new[] { DialogResult.OK, DialogResult.Cancel, DialogResult.Cancel }, results.ToArray());
			Assert.Equal(new[] { false, false, true }, dontRemind);
		}

		[Fact]
		public void SessionRequestDialogRequestsOnItsOwnOrOnRequestAndCancelSendsNothing()
		{
			LicenseController controller = Host.NewController("session");
			var results = new List<DialogResult>();
			var codes = new List<SessionRequestCode?>();
			List<string> boxes = Host.AnswerBoxes();

			try
			{
				Host.OnUiThread(() =>
				{
					// null means no click, so the dialog's own countdown must make the request.
					foreach (string button in new[] { null, "mRequest", "mCancel" })
					{
						using (SessionRequestDialog dialog = new SessionRequestDialog
						{
							ServiceClient = controller.ServiceClient,
							LicenseKey = Floating,
							ProductCode = "TT",
							ProductMajorVersion = 2,
							MachineID = LicenseController.MachineFingerprint
						})
						{
							// The countdown requests after about six seconds: it is waited for only without a click.
							Action[] steps = button == null ? Wait(40) : new Action[] { () => Host.Find<Button>(dialog, button).PerformClick() }.Concat(Wait(5)).ToArray();
							using (Host.Drive(steps))
							{
								results.Add(dialog.Run(null));
							}
							// For the cancelled dialog, a plain dialog is run for 40 more idle
							// steps. This gives a timer left running by the cancelled dialog the
							// time to fire. Its response must stay null.
							if (button == "mCancel")
							{
								// The countdown of the cancelled dialog must not go on to request.
								using (Dialog other = new Dialog())
								using (Host.Drive(Wait(40)))
								{
									other.Run(null);
								}
							}
							codes.Add(dialog.SessionRequestResponse?.Code);
						}
					}
				});
			}
			finally
			{
				UserAssistent.Responder = null;
			}

			Assert.Equal(new[] { DialogResult.OK, DialogResult.OK, DialogResult.Cancel }, results.ToArray());
			// Both requests get the client's LicenseKeyInvalid, and the cancelled dialog has no
			// response at all.
			Assert.Equal(new SessionRequestCode?[] { SessionRequestCode.LicenseKeyInvalid, SessionRequestCode.LicenseKeyInvalid, null }, codes.ToArray());
			// A refused session shows no message box from this dialog.
			Assert.Empty(boxes);
		}

		[Fact]
		public void OfflineSessionRunningOutShowsTheTimeoutDialogAndQuitExitsThroughThePrimaryEditor()
		{
			LicenseController controller = Host.NewController("timeout");
			// The shared primary editor and the two global flags are saved here and restored in
			// the finally block, because the review mode and the editor below change them.
			IWin32Window primaryEditor = Application.Shared.PrimaryEditor;
			bool inTrial = GlobalVariables.InTrial;
			bool inFreeReview = GlobalVariables.InFreeReview;
			List<string> boxes = Host.AnswerBoxes();
			bool granted = false;
			bool timeoutShown = false;
			Editor editor = null;

			// Windows Forms opens its display connection on first use: here, before the network goes.
			Host.OnUiThread(() => new Form().Dispose());
			try
			{
				Host.Offline(() =>
				{
					editor = new Editor();
					Application.Shared.PrimaryEditor = editor;
					editor.Shown += (s, e) =>
					{
						controller.StartNoWizardReviewMode(editor);
						controller.DataFile.LicenseKey = Floating;
						// The offline session started one second short of 48 hours ago.
						// RequestSession should still grant it, and it should run out while the
						// driven steps are waiting.
						controller.DataFile.OfflineFloatingSessionStart = DateTime.Now - TimeSpan.FromHours(48) + TimeSpan.FromSeconds(1);
						granted = controller.RequestSession(true);
					};
					// Each of up to 25 steps looks for the timeout dialog and clicks its mCancel
					// once. A final step closes the editor in case the quit never reached it.
					Action quit = () =>
					{
						LicensingTimeoutDialog dialog = Host.OpenForm<LicensingTimeoutDialog>();
						if (dialog != null && !timeoutShown)
						{
							timeoutShown = true;
							Host.Find<Button>(dialog, "mCancel").PerformClick();
						}
					};
					using (Host.Drive(Enumerable.Repeat(quit, 25).Concat(new Action[] { () => editor.Close() }).ToArray()))
					{
						editor.ShowDialog();
					}
					editor.Dispose();
				});
			}
			finally
			{
				Application.Shared.PrimaryEditor = primaryEditor;
				GlobalVariables.InTrial = inTrial;
				GlobalVariables.InFreeReview = inFreeReview;
				UserAssistent.Responder = null;
			}

			Assert.True(granted);
			Assert.True(timeoutShown);
			// The quit reached the primary editor's HandleCommand as a FileExitCommand with the
			// argument true.
			Assert.IsType<FileExitCommand>(editor.Command);
			Assert.Equal(true, editor.Argument);
			Assert.Empty(boxes);
			// The expired offline session was saved: a new LicenseDataFile read from the same Url
			// reports it expired.
			using (LicenseDataFile stored = new LicenseDataFile((Url)controller.DataFile.SourceUrl))
			{
				Assert.True(stored.IsOfflineFloatingSessionExpired);
			}
		}

		/// <summary>
		/// Builds idle actions for Host.Drive. Each one fills a step without touching the dialog.
		/// </summary>
		static Action[] Wait(int ticks)
		{
			return Enumerable.Repeat<Action>(() => { }, ticks).ToArray();
		}

		/// <summary>A host's main window: it closes on the exit command.</summary>
		class Editor : Form, IResponder
		{
			/// <summary>
			/// Both fields are set by HandleCommand for the asserts. The form closes on any command
			/// it receives, not only the exit command.
			/// </summary>
			public Command Command;
			public object Argument;

			public bool HandleCommand(object sender, Command command, object argument)
			{
				Command = command;
				Argument = argument;
				Close();
				return true;
			}
		}
	}
}
