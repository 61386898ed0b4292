/*
 * Steers the activation wizard that LicenseController.Start opens. Each Host.Drive step acts on
 * whichever EnterLicenseWizardDialog is open at that moment. Next, Back and Record log the short
 * name of the page shown after each click, while AnswerBoxes or a custom responder collects the
 * message box texts. Each test then compares the path of pages and the texts, and checks that a
 * refused or cancelled run activates nothing. The static responder is reset in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.LicensingKit.Tests
{
	/// <summary>The activation wizard as Start runs it: free review, web and phone activation, the proxy page.</summary>
	public class WizardTests
	{
		/// <summary>
		/// The wizard skips user info for Evaluation and Extender and goes straight to registering,
		/// and with Extender it also turns phone activation off.
		/// </summary>
		const string Standard = "STpTyG-JMuHbE-L31IeL-2HPcHy-GcFRl1-SPnXNY-vMIHa/-2o76um-fXfKm/-r5kJP1-VrT+1F-Jokfyf";
		const string Evaluation = "EVrs/6-ILi8IH-n5kxsC-7tVO/H-bkQfyy-/KV5zj-R3j1tw-dTKWTd-dB+Xhk-AS1voQ-G6yyzy-N9Rc85";
		const string Extender = "TXCxql-IOdNKh-iFXiQ2-hzT/pL-jHX2Ji-CLhKcI-hP6Br1-iQFeOU-hGXZnn-al5Wis-CgEBCY-8f4UWs";
		/// <summary>
		/// The start of the refusal message the activation service's answer produces.
		/// </summary>
		const string Invalid = "The license key you have entered is invalid.";

		[Fact]
		public void FreeReviewOnTheTordeNorFrontPageStartsInFreeReview()
		{
			Brand brand = Branding.Name;
			bool review = GlobalVariables.InFreeReview;
			LicenseController controller = Host.NewController("freereview");
			bool contributorPage = false;
			bool started = false;

			// With this brand, Start shows the contributor front page, which offers the free
			// review option mTryEval.
			Branding.Name = Brand.TordeNor;
			try
			{
				Host.OnUiThread(() =>
				{
					using (Host.Drive(
						() =>
						{
							contributorPage = Host.Page(Wizard) is EnterLicenseContributorFrontPageDialogPage;
							Host.Find<RadioButton>(Wizard, "mTryEval").Checked = true;
						},
						() => Wizard.AcceptButton.PerformClick()))
					{
						started = controller.Start(null);
					}
				});
			}
			finally
			{
				Branding.Name = brand;
				GlobalVariables.InFreeReview = review;
			}

			Assert.True(contributorPage);
			Assert.True(started);
			Assert.True(controller.InFreeReview);
			Assert.False(controller.InTrial);
		}

		[Fact]
		public void WebActivationChecksTheKeyAndUserInfoAndReportsTheRefusal()
		{
			LicenseController controller = Host.NewController("web");
			List<string> boxes = Host.AnswerBoxes();
			var pages = new List<string>();
			bool started = true;

			try
			{
				Host.OnUiThread(() =>
				{
					// Trace: Next leads to Start. The key with only its first three groups is
					// refused and the wizard stays on Start. The full key with spaces around it is
					// accepted and leads to SelectMethod, and then to ActivationUserInfo. The
					// empty email is refused, then "ada" is refused as no valid address, and a
					// valid address leads to Register, where the key is refused.
					using (Host.Drive(
						() => Next(pages),
						() => { Type("sync_LicenseKey", "STpTyG-JMuHbE-L31IeL"); Next(pages); },
						() => { Type("sync_LicenseKey", " " + Standard + " "); Next(pages); },
						() => Next(pages),
						() => Next(pages),
						() => { Type("sync_EmailAddress", "ada"); Type("sync_FirstName", "Ada"); Type("sync_LastName", "Lovelace"); Next(pages); },
						() => { Type("sync_EmailAddress", "ada@example.com"); Next(pages); },
						() => { },
						() => { }))
					{
						started = controller.Start(null);
					}
				});
			}
			finally
			{
				UserAssistent.Responder = null;
			}

			Assert.Equal(new[] { "Start", "Start", "SelectMethod", "ActivationUserInfo", "ActivationUserInfo", "ActivationUserInfo", "Register" }, pages);
			Assert.Equal(4, boxes.Count);
			Assert.Equal("Please enter a valid license key", boxes[0]);
			Assert.Equal("Please enter the Email Address.", boxes[1]);
			Assert.Equal("The Email Address is not a valid email address.", boxes[2]);
			Assert.StartsWith(Invalid, boxes[3]);
			Assert.False(started);
			Assert.False(controller.IsActivated);
			// Nothing reached the data file either.
			Assert.True(string.IsNullOrEmpty(controller.DataFile.ActivationCode));
		}

		[Fact]
		public void EvaluationAndTrialExtenderKeysSkipUserInfoAndAnExtenderCannotUseThePhone()
		{
			LicenseController controller = Host.NewController("skip");
			List<string> boxes = Host.AnswerBoxes();
			var pages = new List<string>();
			var phone = new List<bool>();
			var web = new List<bool>();

			try
			{
				Host.OnUiThread(() =>
				{
					// Start runs once for each key, each time on the same controller.
					foreach (string key in new[] { Evaluation, Extender })
					{
						using (Host.Drive(
							() => Next(null),
							() => { Type("sync_LicenseKey", key); Next(null); },
							() =>
							{
								// On SelectMethod, phone is enabled for the evaluation key but not
								// for the extender, while web stays selected in both cases; Next
								// then jumps to Register.
								phone.Add(Host.Find<RadioButton>(Wizard, "phone").Enabled);
								web.Add(Host.Find<RadioButton>(Wizard, "web").Checked);
								Next(pages);
							},
							() => { }))
						{
							controller.Start(null);
						}
					}
				});
			}
			finally
			{
				UserAssistent.Responder = null;
			}

			Assert.Equal(new[] { "Register", "Register" }, pages);
			Assert.Equal(new[] { true, false }, phone);
			Assert.Equal(new[] { true, true }, web);
			Assert.Equal(2, boxes.Count(b => b.StartsWith(Invalid)));
			Assert.False(controller.IsActivated);
		}

		[Fact]
		public void PhoneActivationRefusesAnEmptyOrWrongCodeAndStoresNothing()
		{
			LicenseController controller = Host.NewController("phone");
			List<string> boxes = Host.AnswerBoxes();
			var pages = new List<string>();
			string shownKey = null;
			string shownMachine = null;
			bool started = true;
			// A well-formed activation for this key and machine whose code does not verify.
			string unsigned = string.Format("<Activation LicenseKey=\"{0}\" MachineID=\"{1}\" Code=\"{2}\" Subscription=\"2031-01-01\" Maintenance=\"2031-01-01\"/>",
				Standard, LicenseController.MachineFingerprint, Convert.ToBase64String(new byte[256]));

			try
			{
				Host.OnUiThread(() =>
				{
					// Trace: choosing phone leads to the Phone page, which shows the key and this
					// machine's fingerprint. An empty code is refused, then the code that does not
					// verify is refused, and Cancel asks for confirmation.
					using (Host.Drive(
						() => Next(null),
						() => { Type("sync_LicenseKey", Standard); Next(null); },
						() => { Host.Find<RadioButton>(Wizard, "phone").Checked = true; Next(pages); },
						() =>
						{
							shownKey = Host.Find<TextBox>(Wizard, "mLicenseCode").Text;
							shownMachine = Host.Find<TextBox>(Wizard, "mMachineID").Text;
							Next(pages);
						},
						() => { Type("sync_ActivationCode", unsigned); Next(pages); },
						() => ((Button)Wizard.CancelButton).PerformClick()))
					{
						started = controller.Start(null);
					}
				});
			}
			finally
			{
				UserAssistent.Responder = null;
			}

			Assert.Equal(new[] { "Phone", "Phone", "Phone" }, pages);
			Assert.Equal(Standard, shownKey);
			Assert.Equal(LicenseController.MachineFingerprint, shownMachine);
			Assert.Equal("Please enter an activation code", boxes[0]);
			Assert.Equal("Please enter a valid activation code", boxes[1]);
			Assert.StartsWith("Are you sure you want to cancel the product activation?", boxes[2]);
			Assert.False(started);
			Assert.False(controller.IsActivated);
			Assert.True(string.IsNullOrEmpty(controller.DataFile.ActivationCodeXml));
			// Reading the data file again from disk shows that nothing was saved there either.
			using (LicenseDataFile stored = new LicenseDataFile((Url)controller.DataFile.SourceUrl))
			{
				Assert.True(string.IsNullOrEmpty(stored.ActivationCodeXml));
			}
		}

		[Fact]
		public void ProxyPageChecksAddressPortAndCredentialsAndLeavesOnlyWhenTheProxyAnswers()
		{
			LicenseController controller = Host.NewController("proxypage");
			List<string> boxes = Host.AnswerBoxes();
			var pages = new List<string>();
			// Nothing listens on this port, so a connection through it fails.
			int closedPort = FreePort();
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			string request = null;
			// A fake proxy: it accepts a single connection, keeps the request text and answers
			// with an empty 200.
			Thread answer = new Thread(() =>
			{
				using (TcpClient client = proxy.AcceptTcpClient())
				using (NetworkStream stream = client.GetStream())
				{
					byte[] buffer = new byte[4096];
					request = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
					byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
					stream.Write(ok, 0, ok.Length);
				}
			}) { IsBackground = true };
			answer.Start();

			try
			{
				Host.OnUiThread(() =>
				{
					// Trace: the proxy option is ticked on the key step, and after the user info
					// Next opens Proxy. The empty address is refused; then the port "31x" is
					// refused; then, with authentication on, the missing username is refused; then
					// the closed port cannot be reached. The real proxy port finally leads to
					// Register, where the key is refused.
					using (Host.Drive(
						() => Next(null),
						() => { Type("sync_LicenseKey", Standard); Next(null); },
						() => { Host.Find<CheckBox>(Wizard, "sync_UseProxyConnection").Checked = true; Next(null); },
						() => { Type("sync_EmailAddress", "ada@example.com"); Type("sync_FirstName", "Ada"); Type("sync_LastName", "Lovelace"); Next(pages); },
						() => Next(pages),
						() => { Type("sync_ProxyAddress", "127.0.0.1"); Type("sync_ProxyPort", "31x"); Next(pages); },
						() => { Type("sync_ProxyPort", closedPort.ToString()); Host.Find<CheckBox>(Wizard, "sync_ProxyEnableAuthentication").Checked = true; Next(pages); },
						() => { Type("sync_ProxyUsername", "ada"); Type("sync_ProxyPassword", "secret"); Next(pages); },
						() => { Type("sync_ProxyPort", ((IPEndPoint)proxy.LocalEndpoint).Port.ToString()); Next(pages); },
						() => { },
						() => { }))
					{
						controller.Start(null);
					}
				});
			}
			finally
			{
				UserAssistent.Responder = null;
				proxy.Stop();
			}

			Assert.Equal(new[] { "Proxy", "Proxy", "Proxy", "Proxy", "Proxy", "Register" }, pages);
			Assert.Equal("Please enter the Proxy Address.", boxes[0]);
			Assert.Equal("The Proxy Port must be a whole number.", boxes[1]);
			Assert.Equal("Please enter the Proxy Username.", boxes[2]);
			Assert.StartsWith("Failed to contact the activation service", boxes[3]);
			Assert.StartsWith(Invalid, boxes[4]);
			// The proxy got a GET with an absolute address, so the wizard sent its check through
			// the proxy.
			Assert.StartsWith("GET http://www.vendor.example/index.asp", request);
		}

		[Fact]
		public void BackLeavesAPageUncheckedAlongTheHistoryAndCancelAsksOnlyOnceAKeyIsAccepted()
		{
			LicenseController controller = Host.NewController("back");
			var boxes = new List<string>();
			var pages = new List<string>();
			DialogResult answer = DialogResult.No;
			bool backAtFront = true;
			bool phoneAfterExtender = false;
			bool started = true;
			bool startedAgain = true;
			// YesNo boxes take the current value of answer, first No, and other boxes get OK.
			UserAssistent.Responder = (text, buttons) =>
			{
				boxes.Add(text);
				return buttons == MessageBoxButtons.YesNo ? answer : DialogResult.OK;
			};

			try
			{
				Host.OnUiThread(() =>
				{
					// Trace: the extender key leads to SelectMethod and Back returns to Start. A
					// standard key leads to SelectMethod with phone enabled again, and Back
					// returns to Start. Back with "no key" reaches FrontPage without any check,
					// where Back is disabled. Cancel asks, and No keeps the wizard open; Cancel
					// again with Yes closes it.
					using (Host.Drive(
						() => Next(null),
						() => { Type("sync_LicenseKey", Extender); Next(pages); },
						() => { Back(pages); },
						() => { Type("sync_LicenseKey", Standard); Next(pages); phoneAfterExtender = Host.Find<RadioButton>(Wizard, "phone").Enabled; },
						() => { Back(pages); },
						() => { Type("sync_LicenseKey", "no key"); Back(pages); backAtFront = Wizard.BackButton.Enabled; },
						() => { ((Button)Wizard.CancelButton).PerformClick(); Record(pages); },
						() => { answer = DialogResult.Yes; ((Button)Wizard.CancelButton).PerformClick(); }))
					{
						started = controller.Start(null);
					}

					// This new Start has accepted no key, so Cancel closes without asking, which
					// leaves the two boxes from the first run.
					using (Host.Drive(() => ((Button)Wizard.CancelButton).PerformClick()))
					{
						startedAgain = controller.Start(null);
					}
				});
			}
			finally
			{
				UserAssistent.Responder = null;
			}

			Assert.Equal(new[] { "SelectMethod", "Start", "SelectMethod", "Start", "FrontPage", "FrontPage" }, pages);
			// Phone activation comes back once the extender key is replaced by a standard one.
			Assert.True(phoneAfterExtender);
			Assert.False(backAtFront);
			Assert.Equal(2, boxes.Count);
			Assert.All(boxes, b => Assert.StartsWith("Are you sure you want to cancel the product activation?", b));
			Assert.False(started);
			Assert.False(startedAgain);
		}

		static EnterLicenseWizardDialog Wizard
		{
			// Looked up on every access, because each Start opens a new dialog.
			get { return Host.OpenForm<EnterLicenseWizardDialog>(); }
		}

		static void Type(string name, string text)
		{
			Host.Find<TextBox>(Wizard, name).Text = text;
		}

		/// <summary>Clicks Next and records the page the wizard then shows (when pages is given).</summary>
		static void Next(List<string> pages)
		{
			Wizard.NextButton.PerformClick();
			Record(pages);
		}

		static void Back(List<string> pages)
		{
			Wizard.BackButton.PerformClick();
			Record(pages);
		}

		/// <summary>The short name of the shown page: "EnterLicenseStartDialogPage" is "Start".</summary>
		static void Record(List<string> pages)
		{
			// Without a list nothing is recorded, so steps can click through pages that are not
			// part of the checked path.
			if (pages != null)
				pages.Add(Host.Page(Wizard).GetType().Name.Replace("EnterLicense", "").Replace("DialogPage", ""));
		}

		static int FreePort()
		{
			// Binding port 0 lets the system pick a free port; the listener is stopped straight
			// away, so nothing accepts connections there.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
