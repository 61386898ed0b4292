using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	#region Application

	/// <summary>
	/// The host's application object. The host creates one at start-up, which makes it Shared, and
	/// sets the members that describe its windows: PrimaryEditor (the main form), Icon,
	/// ProductConfiguration, WpfHosted and a SplashForm.
	/// </summary>
	public class Application
	{
		#region Fields

		private static Application smShared;

		private readonly string mTitle;
		private readonly Version mVersion;
		private readonly string mCompany;
		private readonly WpfIntegrationController mWpfIntegrationController;
		private Icon mIcon;

		#endregion Fields

		#region Constructors

		public Application( string title, Version version, string company )
		{
			mTitle = title;
			mVersion = version;
			mCompany = company;
			mWpfIntegrationController = new WpfIntegrationController( this );
			smShared = this;
		}

		#endregion Constructors

		#region Properties

		/// <summary>The application the host created last.</summary>
		public static Application Shared
		{
			get { return smShared; }
		}

		public string Title
		{
			get { return mTitle; }
		}

		public Version Version
		{
			get { return mVersion; }
		}

		public string Company
		{
			get { return mCompany; }
		}

		/// <summary>The application's icon; the main form's icon when none was set.</summary>
		public Icon Icon
		{
			get
			{
				Form main = PrimaryEditor as Form;
				return mIcon ?? ( main != null ? main.Icon : null );
			}
			set { mIcon = value; }
		}

		/// <summary>The host's main window, the owner of the licensing dialogs.</summary>
		public IWin32Window PrimaryEditor { get; set; }

		/// <summary>True when the host's main window is a WPF window.</summary>
		public bool WpfHosted { get; set; }

		public WpfIntegrationController WpfIntegrationController
		{
			get { return mWpfIntegrationController; }
		}

		public ProductConfiguration ProductConfiguration { get; set; }

		/// <summary>The splash form the host shows while it starts; CloseSplashForm closes it.</summary>
		public Form SplashForm { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>Closes the splash form, if the host set one, so that dialogs are not hidden behind it.</summary>
		public void CloseSplashForm()
		{
			Form splash = SplashForm;
			SplashForm = null;

			if ( splash == null || splash.IsDisposed )
			{
				return;
			}

			if ( splash.InvokeRequired )
			{
				splash.Invoke( new Action( splash.Close ) );
			}
			else
			{
				splash.Close();
			}
		}

		#endregion Methods
	}

	#endregion Application

	#region ProductConfiguration

	/// <summary>The product the host runs as: its title and the trial version its trial belongs to.</summary>
	public class ProductConfiguration
	{
		public string ProductTitle { get; set; }

		public int? ProductTrialVersion { get; set; }
	}

	#endregion ProductConfiguration

	#region WpfIntegrationController

	/// <summary>Finds and restores the host's main window for dialogs shown while the host runs.</summary>
	public class WpfIntegrationController
	{
		#region Fields

		private readonly Application mApplication;

		#endregion Fields

		internal WpfIntegrationController( Application application )
		{
			mApplication = application;
		}

		/// <summary>The form that holds the control; the host's main form when there is none.</summary>
		public Form GetTopLevelForm( Control control )
		{
			Form form = control != null ? control.TopLevelControl as Form : null;
			return form ?? mApplication.PrimaryEditor as Form;
		}

		public FormWindowState GetWindowState( Form form )
		{
			return form != null ? form.WindowState : FormWindowState.Normal;
		}

		/// <summary>Brings the host's main window back from minimized and activates it.</summary>
		public void RestoreMainWindow()
		{
			Form main = GetTopLevelForm( null );
			if ( main == null || main.IsDisposed )
			{
				return;
			}

			if ( main.WindowState == FormWindowState.Minimized )
			{
				main.WindowState = FormWindowState.Normal;
			}
			main.Activate();
		}

		/// <summary>The process's main window (the WPF main window when hosted); null when it has none.</summary>
		public IWin32Window GetWin32MainWindow()
		{
			IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
			return handle == IntPtr.Zero ? null : new WindowHandle( handle );
		}

		#region WindowHandle

		private class WindowHandle : IWin32Window
		{
			private readonly IntPtr mHandle;

			public WindowHandle( IntPtr handle )
			{
				mHandle = handle;
			}

			public IntPtr Handle
			{
				get { return mHandle; }
			}
		}

		#endregion WindowHandle
	}

	#endregion WpfIntegrationController
}
