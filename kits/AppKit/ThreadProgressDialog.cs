using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	#region ThreadProgressDialog

	/// <summary>
	/// Shows a progress bar while work runs in the background: the BackgroundWorker if one is set,
	/// else the BackgroundJob handlers. The dialog closes with OK when the work ends (Abort when it
	/// threw) and with Cancel when the user cancels; cancelling asks the worker to stop.
	/// </summary>
	public class ThreadProgressDialog : Dialog
	{
		#region Fields

		private readonly ProgressBar mProgressBar = new ProgressBar();
		private readonly Button mCancel = new Button();
		private BackgroundWorker mBackgroundWorker;

		#endregion Fields

		public event DoWorkEventHandler BackgroundJob;

		#region Constructors

		public ThreadProgressDialog()
		{
			mProgressBar.Style = ProgressBarStyle.Marquee;
			mProgressBar.Location = new Point( 12, 16 );
			mProgressBar.Size = new Size( 336, 18 );

			mCancel.Text = SharedStrings.DialogCancel;
			mCancel.Location = new Point( 268, 48 );
			mCancel.Size = new Size( 80, 25 );

			Controls.Add( mProgressBar );
			Controls.Add( mCancel );
			CancelButton = mCancel;
			ClientSize = new Size( 360, 84 );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
		}

		#endregion Constructors

		#region Properties

		/// <summary>The worker to run; when none is set, one runs the BackgroundJob handlers.</summary>
		public BackgroundWorker BackgroundWorker
		{
			get { return mBackgroundWorker; }
			set { mBackgroundWorker = value; }
		}

		public override ProgressBar ProgressBar
		{
			get { return mProgressBar; }
		}

		#endregion Properties

		#region Overrides

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();
			mCancel.Text = SharedStrings.DialogCancel;
		}

		/// <summary>Starts the work once the dialog is on screen, so that its end can close it.</summary>
		protected override void OnDialogVisible( EventArgs e )
		{
			base.OnDialogVisible( e );

			if ( mBackgroundWorker == null )
			{
				mBackgroundWorker = new BackgroundWorker();
				mBackgroundWorker.DoWork += ( sender, args ) =>
				{
					DoWorkEventHandler job = BackgroundJob;
					if ( job != null )
					{
						job( this, args );
					}
				};
			}

			mBackgroundWorker.WorkerSupportsCancellation = true;
			mBackgroundWorker.RunWorkerCompleted += OnWorkCompleted;

			// The worker reports its end to the context current when it starts. Mono's Windows
			// Forms context posts to the first UI thread of the process, so the dialog's own
			// thread is made the context here.
			SynchronizationContext previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext( new DialogContext( this ) );
			try
			{
				mBackgroundWorker.RunWorkerAsync();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext( previous );
			}
		}

		protected override void OnCancelDialog( CancelEventArgs e )
		{
			base.OnCancelDialog( e );

			if ( !e.Cancel && mBackgroundWorker != null && mBackgroundWorker.IsBusy )
			{
				mBackgroundWorker.CancelAsync();
			}
		}

		#endregion Overrides

		#region Private methods

		private void OnWorkCompleted( object sender, RunWorkerCompletedEventArgs e )
		{
			( (BackgroundWorker)sender ).RunWorkerCompleted -= OnWorkCompleted;

			if ( !IsDisposed && Visible )
			{
				CloseDialog( e.Cancelled ? DialogResult.Cancel : e.Error != null ? DialogResult.Abort : DialogResult.OK );
			}
		}

		#endregion Private methods

		#region DialogContext

		/// <summary>Runs what the worker posts on the dialog's thread; nothing once the dialog is gone.</summary>
		private sealed class DialogContext : SynchronizationContext
		{
			private readonly Control mControl;

			public DialogContext( Control control )
			{
				mControl = control;
			}

			public override void Post( SendOrPostCallback d, object state )
			{
				try
				{
					mControl.BeginInvoke( d, state );
				}
				catch ( InvalidOperationException )
				{
					// The dialog was closed while the work ran: nobody waits for the result.
				}
			}
		}

		#endregion DialogContext
	}

	#endregion ThreadProgressDialog

	#region CustomBackgroundWorker

	/// <summary>A BackgroundWorker that records the exception its work throws in the context.</summary>
	public class CustomBackgroundWorker : BackgroundWorker
	{
		private readonly ExecContext mContext;

		public CustomBackgroundWorker( ExecContext context )
		{
			mContext = context;
		}

		protected override void OnDoWork( DoWorkEventArgs e )
		{
			try
			{
				base.OnDoWork( e );
			}
			catch ( Exception ex )
			{
				if ( mContext != null )
				{
					mContext.LastException = ex;
					mContext.LogException( "Background work failed: {0}", ex.Message );
				}
				throw;
			}
		}
	}

	#endregion CustomBackgroundWorker
}
