using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LicensingKit;
using Xunit;
using Application = TELTATRO.AppKit.Application;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELTATRO.LicensingKit.Tests
{
	/// <summary>
	/// Does a host program's part for the tests: the application object, controllers with their own
	/// registry names and data folder, a UI thread, a thread with no network, and steps that drive
	/// a dialog the way a user clicks through it.
	/// </summary>
	static class Host
	{
		public static readonly Application Application;
		public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "LicensingKitTests", Guid.NewGuid().ToString("N"));

		static Host()
		{
			Application = new Application("Licensing Tests", new Version(2, 1), "Test Company");
			GlobalVariables.ProgramTitle = Application.Title;
			GlobalVariables.ProgramTitleFullVersion = Application.Title + " 2.1";
			GlobalVariables.ProgramVersionValue = 2;
			Directory.CreateDirectory(DataFolder);
		}

		/// <summary>A controller as a host makes one, on its own registry key, data file and trial record.</summary>
		public static LicenseController NewController(string name)
		{
			string unique = name + Guid.NewGuid().ToString("N");
			LicenseController controller = new LicenseController("LicensingKitTests\\" + unique, true, new Url(Path.Combine(DataFolder, unique + ".mcdat")));
			controller.KeyVersion = unique;
			controller.PublicKey = new Url("resources:Activation/Public.xml");
			controller.UIController = new LicenseUIController { Controller = controller };
			return controller;
		}

		/// <summary>Answers every message box with Yes or OK and returns the texts shown.</summary>
		public static System.Collections.Generic.List<string> AnswerBoxes(DialogResult yesNo = DialogResult.Yes)
		{
			var texts = new System.Collections.Generic.List<string>();
			UserAssistent.Responder = (text, buttons) =>
			{
				texts.Add(text);
				return buttons == MessageBoxButtons.YesNo ? yesNo : DialogResult.OK;
			};
			return texts;
		}

		/// <summary>Runs the action on a UI (STA) thread and rethrows what it threw.</summary>
		public static void OnUiThread(Action action)
		{
			Run(action, ApartmentState.STA, false);
		}

		/// <summary>
		/// Runs the action on a thread in a network namespace of its own, where the machine has no
		/// network (needs root, as CI runs).
		/// </summary>
		public static void Offline(Action action)
		{
			Run(action, ApartmentState.STA, true);
		}

		[DllImport("libc", SetLastError = true)]
		static extern int unshare(int flags);

		static void Run(Action action, ApartmentState apartment, bool offline)
		{
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					if (offline && unshare(0x40000000) != 0)
						throw new InvalidOperationException("unshare(CLONE_NEWNET) failed: " + Marshal.GetLastWin32Error());
					action();
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			thread.SetApartmentState(apartment);
			thread.Start();
			thread.Join();
			if (error != null)
				throw new Exception(error.Message, error);
		}

		/// <summary>
		/// Carries out the steps one per timer tick while dialogs run modally on this thread (start
		/// it before the dialog runs). Dialogs still open after the steps are closed, so a test
		/// never hangs.
		/// </summary>
		public static Timer Drive(params Action[] steps)
		{
			int next = 0;
			bool busy = false;
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				if (busy)
					return;
				busy = true;
				try
				{
					if (next < steps.Length)
						steps[next++]();
					else
					{
						timer.Stop();
						foreach (Form form in System.Windows.Forms.Application.OpenForms.OfType<Dialog>().Reverse().ToList())
							form.Close();
					}
				}
				finally
				{
					busy = false;
				}
			};
			timer.Start();
			return timer;
		}

		public static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true).FirstOrDefault();
		}

		/// <summary>The page a wizard shows.</summary>
		public static Dialog Page(WizardDialog wizard)
		{
			return wizard.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<Dialog>().FirstOrDefault(p => p.Visible);
		}

		/// <summary>The wizard that is open, while a controller runs it.</summary>
		public static T OpenForm<T>() where T : Form
		{
			return System.Windows.Forms.Application.OpenForms.OfType<T>().LastOrDefault();
		}
	}
}
