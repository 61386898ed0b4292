using System;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.LicensingKit;
using Application = TELTATRO.AppKit.Application;

namespace LicensingExample
{
	/// <summary>
	/// A small host program: it starts the licence check, which shows the activation wizard, and
	/// shows the outcome on its main form.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application application = new Application( "Licensing Example", new Version( 1, 0 ), "Example Company" );
			GlobalVariables.ProgramTitle = application.Title;
			GlobalVariables.ProgramTitleFullVersion = application.Title + " " + application.Version;
			GlobalVariables.ProgramVersionValue = application.Version.Major;

			MainForm mainForm = new MainForm();
			application.PrimaryEditor = mainForm;

			LicenseController controller = new LicenseController();
			controller.PublicKey = new Url( "resources:Activation/Public.xml" );
			controller.UIController = new LicenseUIController { Controller = controller };

			bool licensed = controller.Start( mainForm );

			if ( !licensed )
				mainForm.Status = "Not licensed.";
			else if ( controller.IsActivated )
				mainForm.Status = "Activated.";
			else if ( controller.InTrial )
				mainForm.Status = string.Format( "In trial: {0} days left.", controller.TrialDaysLeft );
			else if ( controller.InFreeReview )
				mainForm.Status = "Free review.";
			mainForm.Status += Environment.NewLine + controller.NotificationMessage;

			mainForm.FormClosed += ( sender, e ) => controller.Shutdown();
			System.Windows.Forms.Application.Run( mainForm );
		}
	}

	/// <summary>
	/// The main window. It exits when the licensing kit asks it to (for instance when a floating
	/// session times out).
	/// </summary>
	class MainForm : Form, IResponder
	{
		private Label mStatus = new Label { Dock = DockStyle.Fill, Padding = new Padding( 12 ) };

		public MainForm()
		{
			Text = Application.Shared.Title;
			ClientSize = new System.Drawing.Size( 400, 120 );
			Controls.Add( mStatus );
		}

		public string Status
		{
			get { return mStatus.Text; }
			set { mStatus.Text = value; }
		}

		public bool HandleCommand( object sender, Command command, object argument )
		{
			if ( !( command is FileExitCommand ) )
				return false;

			Close();
			return true;
		}
	}
}
