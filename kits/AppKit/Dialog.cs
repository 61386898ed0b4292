using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// A modal dialog, or a page of a WizardDialog. Run shows it; before it shows,
	/// InitLocalizedStrings (once), then OnDialogInit (once), then the controls are loaded from
	/// the PropertyBag and OnDialogActivated and OnUpdateUI(null) run; OnDialogVisible runs when
	/// it is on screen. A page is activated each time the wizard shows it and deactivated when
	/// the wizard leaves it.
	/// Controls named "sync_Key" are bound to the bag entry "Key": a text box by its text, a check
	/// box by its state, a group of radio buttons by the Tag of the checked one.
	/// Button clicks go to OnControlClicked; when it does not handle them, the accept button (the
	/// AcceptButton, a button whose DialogResult is OK or whose caption is SharedStrings.DialogOK)
	/// validates (OnValidateInput), accepts (OnAcceptInput), saves the controls to the
	/// AcceptPropertyBag and closes with OK; the cancel button (likewise) asks OnCancelDialog and
	/// closes with Cancel. A change of a check box, radio button or text goes to
	/// OnSelectedIndexChanged and then OnUpdateUI; leaving a text box to OnTextEditingEnded.
	/// With EnableBackgroundThread set, activation runs OnStartBackgroundThread on the UI thread,
	/// whose base starts OnDoBackgroundThreadTask on a worker thread; OnBackgroundThreadFinished
	/// follows on the UI thread.
	/// </summary>
	public class Dialog : Form
	{
		#region Fields

		private const string SyncPrefix = "sync_";

		private readonly ExecContext mExecContext = new ExecContext();
		private readonly Dictionary<Control, DialogResult> mButtonResults = new Dictionary<Control, DialogResult>();
		private WizardDialog mWizard;
		private PropertyBag mPropertyBag;
		private PropertyBag mAcceptPropertyBag;
		private UserAssistent mUA;
		private bool mPreviewMode;
		private bool mLocalized;
		private bool mInitialized;
		private bool mLoading;
		private bool mClosing;
		private bool mBackgroundThreadRunning;
		private System.Windows.Forms.Timer mBackgroundTimer;

		#endregion Fields

		#region Constructors

		public Dialog()
		{
			StartPosition = FormStartPosition.CenterParent;
		}

		#endregion Constructors

		#region Properties

		/// <summary>The context-sensitive help topic of the dialog.</summary>
		public string HelpSystemCSHID { get; set; }

		/// <summary>Message boxes owned by this dialog.</summary>
		public UserAssistent UA
		{
			get { return mUA ?? ( mUA = new UserAssistent( this ) ); }
		}

		/// <summary>The wizard this page belongs to; the wizard itself for a wizard; else null.</summary>
		public WizardDialog WizardDialog
		{
			get { return mWizard ?? this as WizardDialog; }
		}

		/// <summary>The wizard for a page, else the dialog itself.</summary>
		public Dialog RootDialog
		{
			get { return mWizard != null ? mWizard : this; }
		}

		/// <summary>True only when set for a design preview (on the dialog or its wizard).</summary>
		public bool PreviewMode
		{
			get { return mPreviewMode || ( mWizard != null && mWizard.PreviewMode ); }
			set { mPreviewMode = value; }
		}

		/// <summary>The bag the controls are loaded from; a page uses its wizard's unless one is set.</summary>
		public PropertyBag PropertyBag
		{
			get { return mPropertyBag ?? ( mWizard != null ? mWizard.PropertyBag : null ); }
			set { mPropertyBag = value; }
		}

		/// <summary>The bag the controls are saved to on accept; a page uses its wizard's unless one is set.</summary>
		public PropertyBag AcceptPropertyBag
		{
			get { return mAcceptPropertyBag ?? ( mWizard != null ? mWizard.AcceptPropertyBag : null ); }
			set { mAcceptPropertyBag = value; }
		}

		/// <summary>The context of the dialog's work (a page shares its wizard's).</summary>
		public ExecContext ExecContext
		{
			get { return mWizard != null ? mWizard.ExecContext : mExecContext; }
		}

		/// <summary>A page with background work stays hidden until the work has finished.</summary>
		public bool DelayVisibility { get; set; }

		/// <summary>Activation starts background work (OnStartBackgroundThread).</summary>
		public bool EnableBackgroundThread { get; set; }

		/// <summary>While the background work runs, a timer steps a block-style ProgressBar.</summary>
		public bool EnableWhileBackgroundThreadRunningTimer { get; set; }

		/// <summary>The bar SetProgress drives.</summary>
		public virtual ProgressBar ProgressBar
		{
			get { return null; }
		}

		internal WizardDialog Wizard
		{
			set { mWizard = value; }
		}

		internal bool IsBackgroundThreadRunning
		{
			get { return mBackgroundThreadRunning; }
		}

		#endregion Properties

		#region Public methods

		/// <summary>Sets the captions. Run calls it unless it was called before.</summary>
		public virtual void InitLocalizedStrings()
		{
			mLocalized = true;
		}

		/// <summary>Shows the dialog modally, owned by the owner (or by none), and returns its result.</summary>
		public DialogResult Run( IWin32Window owner )
		{
			mClosing = false;
			return owner != null ? ShowDialog( owner ) : ShowDialog();
		}

		public void CloseDialog()
		{
			CloseDialog( DialogResult.OK );
		}

		/// <summary>Closes the dialog (a page closes its wizard) with the result.</summary>
		public void CloseDialog( DialogResult result )
		{
			if ( mWizard != null )
			{
				mWizard.CloseDialog( result );
				return;
			}

			mClosing = true;
			DialogResult = result;
			if ( !Modal && Visible )
			{
				Close();
			}
		}

		public void MakeCancelButtonCancelButton()
		{
			SetCancelCaption( SharedStrings.DialogCancel );
		}

		public void MakeCancelButtonCloseButton()
		{
			SetCancelCaption( "Close" );
		}

		/// <summary>Writes the sync_ controls' values to the bag.</summary>
		public void SaveToPropertyBag( PropertyBag bag )
		{
			if ( bag == null )
			{
				return;
			}

			foreach ( Control c in BoundControls( this ) )
			{
				CheckBox check = c as CheckBox;
				RadioButton radio = c as RadioButton;
				object value = check != null ? check.Checked : radio != null ? radio.Checked : (object)GetControlString( c );
				if ( value != null )
				{
					bag[c.Name.Substring( SyncPrefix.Length )] = value;
				}
			}
		}

		/// <summary>Sets the sync_ controls from the bag's values; controls without a value keep theirs.</summary>
		public void LoadFromPropertyBag( PropertyBag bag )
		{
			if ( bag == null )
			{
				return;
			}

			mLoading = true;
			try
			{
				foreach ( Control c in BoundControls( this ) )
				{
					object value = bag[c.Name.Substring( SyncPrefix.Length )];
					if ( value != null )
					{
						SetControlValue( c, value );
					}
				}
			}
			finally
			{
				mLoading = false;
			}
		}

		/// <summary>
		/// The text of a text box; for a group of radio buttons the Tag (else the name) of the
		/// checked one, null when none is checked; otherwise the control's text.
		/// </summary>
		public string GetControlString( Control c )
		{
			if ( c is TextBoxBase || c.Controls.Count == 0 )
			{
				return c.Text;
			}

			RadioButton radio = CheckedRadioButton( c );
			return radio != null ? TagOf( radio ) : null;
		}

		public bool ValidateNonEmpty( Control c, string name )
		{
			return !string.IsNullOrWhiteSpace( GetControlString( c ) )
				|| ReportInvalid( c, string.Format( "Please enter the {0}.", name ) );
		}

		public bool ValidateInteger( Control c, string name, bool allowEmpty )
		{
			return new IntegerValidator( name, allowEmpty ).TryValidate( GetControlString( c ) )
				|| ReportInvalid( c, string.Format( "The {0} must be a whole number.", name ) );
		}

		/// <param name="allowList">The text may hold several addresses separated by ',' or ';'.</param>
		public bool ValidateEmailAddress( Control c, bool allowEmpty, string name, bool allowList )
		{
			string text = GetControlString( c ) ?? string.Empty;
			string[] addresses = allowList && text.Trim().Length > 0
				? text.Split( new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries )
				: new[] { text };
			EmailAddressValidator validator = new EmailAddressValidator( name, allowEmpty );

			foreach ( string address in addresses )
			{
				if ( !validator.TryValidate( address ) )
				{
					return ReportInvalid( c, string.Format( "The {0} is not a valid email address.", name ) );
				}
			}
			return true;
		}

		/// <summary>Focuses the control that holds the wrong value and selects its text.</summary>
		public void ShowValidationError( Control c )
		{
			TextBoxBase textBox = c as TextBoxBase;
			if ( textBox != null )
			{
				textBox.SelectAll();
			}
			c.Focus();
		}

		/// <summary>Sets the ProgressBar to value of max (from any thread).</summary>
		public void SetProgress( int value, int max )
		{
			ProgressBar bar = ProgressBar;
			if ( bar == null )
			{
				return;
			}

			if ( bar.InvokeRequired )
			{
				bar.BeginInvoke( new Action( () => SetProgress( value, max ) ) );
				return;
			}

			bar.Minimum = 0;
			bar.Maximum = Math.Max( max, 0 );
			bar.Value = Math.Min( Math.Max( value, 0 ), bar.Maximum );
		}

		#endregion Public methods

		#region Virtual methods

		/// <returns>true when the click was handled.</returns>
		protected virtual bool OnControlClicked( Control c )
		{
			return false;
		}

		/// <summary>Checks the input before the dialog (or page) is left; a cancelled event keeps it open.</summary>
		protected virtual void OnValidateInput( CancelEventArgs e )
		{
		}

		protected virtual void OnAcceptInput( EventArgs e )
		{
		}

		/// <summary>Runs before the dialog is cancelled; a cancelled event keeps it open.</summary>
		protected virtual void OnCancelDialog( CancelEventArgs e )
		{
		}

		protected virtual void OnDialogInit( EventArgs e )
		{
		}

		protected virtual void OnDialogActivated( EventArgs e )
		{
		}

		protected virtual void OnDialogDeactivated( EventArgs e )
		{
		}

		protected virtual void OnDialogVisible( EventArgs e )
		{
		}

		protected virtual void OnSelectedIndexChanged( Control c )
		{
		}

		protected virtual void OnUpdateUI( Control c )
		{
		}

		protected virtual void OnTextEditingEnded( Control c )
		{
		}

		/// <summary>Starts OnDoBackgroundThreadTask on a worker thread; overrides call it last.</summary>
		protected virtual void OnStartBackgroundThread( EventArgs e )
		{
			mBackgroundThreadRunning = true;
			if ( mWizard != null )
			{
				mWizard.UpdateButtons();
			}

			if ( EnableWhileBackgroundThreadRunningTimer )
			{
				mBackgroundTimer = new System.Windows.Forms.Timer();
				mBackgroundTimer.Interval = 100;
				mBackgroundTimer.Tick += OnBackgroundTimerTick;
				mBackgroundTimer.Start();
			}

			Thread thread = new Thread( RunBackgroundThread );
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>The background work; runs on a worker thread.</summary>
		protected virtual void OnDoBackgroundThreadTask( EventArgs e )
		{
		}

		/// <summary>Runs on the UI thread when the background work has ended.</summary>
		protected virtual void OnBackgroundThreadFinished( EventArgs e )
		{
		}

		#endregion Virtual methods

		#region Form overrides

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			if ( mWizard == null && !DesignMode )
			{
				InitializeDialog();
				ActivateDialog();
			}
		}

		protected override void OnShown( EventArgs e )
		{
			base.OnShown( e );

			if ( mWizard == null && !DesignMode )
			{
				ShowDialogVisible();
			}
		}

		/// <summary>Closing the window (title bar, Escape, a Cancel result) asks OnCancelDialog first.</summary>
		protected override void OnFormClosing( FormClosingEventArgs e )
		{
			if ( !mClosing && e.CloseReason == CloseReason.UserClosing
				&& ( DialogResult == DialogResult.None || DialogResult == DialogResult.Cancel )
				&& !ConfirmCancel() )
			{
				e.Cancel = true;
			}

			base.OnFormClosing( e );

			if ( e.Cancel )
			{
				mClosing = false;
				DialogResult = DialogResult.None;
			}
		}

		#endregion Form overrides

		#region Internal methods

		internal void InitializeDialog()
		{
			if ( mInitialized )
			{
				return;
			}

			if ( !mLocalized )
			{
				InitLocalizedStrings();
			}
			HookControls( this );
			mInitialized = true;
			OnDialogInit( EventArgs.Empty );
		}

		internal virtual void ActivateDialog()
		{
			LoadFromPropertyBag( PropertyBag );
			OnDialogActivated( EventArgs.Empty );
			OnUpdateUI( null );

			if ( EnableBackgroundThread && !PreviewMode )
			{
				OnStartBackgroundThread( EventArgs.Empty );
			}
		}

		internal void DeactivateDialog()
		{
			OnDialogDeactivated( EventArgs.Empty );
		}

		internal virtual void ShowDialogVisible()
		{
			OnDialogVisible( EventArgs.Empty );
		}

		internal void ValidateInput( CancelEventArgs e )
		{
			OnValidateInput( e );
		}

		/// <summary>Validates, accepts, saves to the AcceptPropertyBag and closes with OK.</summary>
		internal void AcceptDialog()
		{
			CancelEventArgs e = new CancelEventArgs();
			OnValidateInput( e );
			if ( e.Cancel )
			{
				return;
			}

			OnAcceptInput( EventArgs.Empty );
			SaveToPropertyBag( AcceptPropertyBag );
			CloseDialog( DialogResult.OK );
		}

		/// <summary>Cancels the dialog unless OnCancelDialog keeps it open.</summary>
		internal void CancelDialog()
		{
			if ( ConfirmCancel() )
			{
				CloseDialog( DialogResult.Cancel );
			}
		}

		/// <summary>Checks before the click goes to OnControlClicked; false drops it.</summary>
		internal virtual bool PrepareClick( Control c )
		{
			return true;
		}

		/// <summary>What a click does after OnControlClicked: accept, cancel or close.</summary>
		internal virtual void DefaultClick( Control c, bool handled )
		{
			DialogResult result;
			if ( !mButtonResults.TryGetValue( c, out result ) && !handled )
			{
				if ( c == AcceptButton || c.Text == SharedStrings.DialogOK )
				{
					result = DialogResult.OK;
				}
				else if ( c == CancelButton || c.Text == SharedStrings.DialogCancel )
				{
					result = DialogResult.Cancel;
				}
			}

			if ( result == DialogResult.OK )
			{
				AcceptDialog();
			}
			else if ( result == DialogResult.Cancel )
			{
				CancelDialog();
			}
			else if ( result != DialogResult.None )
			{
				CloseDialog( result );
			}
		}

		#endregion Internal methods

		#region Private methods

		private bool ConfirmCancel()
		{
			CancelEventArgs e = new CancelEventArgs();
			OnCancelDialog( e );
			return !e.Cancel;
		}

		private bool ReportInvalid( Control c, string message )
		{
			UA.Message = message;
			UA.ReportException();
			ShowValidationError( c );
			return false;
		}

		private void SetCancelCaption( string text )
		{
			Button cancel = RootDialog.CancelButton as Button;
			if ( cancel != null )
			{
				cancel.Text = text;
			}
		}

		/// <summary>The sync_ controls, without those of nested dialogs (a wizard's pages).</summary>
		private static IEnumerable<Control> BoundControls( Control parent )
		{
			foreach ( Control c in parent.Controls )
			{
				if ( c is Dialog )
				{
					continue;
				}

				if ( IsBound( c ) )
				{
					yield return c;
				}

				foreach ( Control child in BoundControls( c ) )
				{
					yield return child;
				}
			}
		}

		private static bool IsBound( Control c )
		{
			return c.Name != null && c.Name.StartsWith( SyncPrefix, StringComparison.Ordinal );
		}

		private static RadioButton CheckedRadioButton( Control group )
		{
			foreach ( Control c in group.Controls )
			{
				RadioButton radio = c as RadioButton;
				if ( radio != null && radio.Checked )
				{
					return radio;
				}
			}
			return null;
		}

		private static string TagOf( RadioButton radio )
		{
			return radio.Tag != null ? radio.Tag.ToString() : radio.Name;
		}

		private static void SetControlValue( Control c, object value )
		{
			string text = Convert.ToString( value, CultureInfo.InvariantCulture );
			bool isChecked;
			if ( value is bool )
			{
				isChecked = (bool)value;
			}
			else
			{
				bool.TryParse( text, out isChecked );
			}

			if ( c is CheckBox )
			{
				( (CheckBox)c ).Checked = isChecked;
			}
			else if ( c is RadioButton )
			{
				( (RadioButton)c ).Checked = isChecked;
			}
			else if ( c is TextBoxBase || c.Controls.Count == 0 )
			{
				c.Text = text;
			}
			else
			{
				foreach ( Control child in c.Controls )
				{
					RadioButton radio = child as RadioButton;
					if ( radio != null && TagOf( radio ) == text )
					{
						radio.Checked = true;
					}
				}
			}
		}

		private void HookControls( Control parent )
		{
			foreach ( Control c in parent.Controls )
			{
				if ( c is Dialog )
				{
					continue;
				}

				Button button = c as Button;
				if ( button != null )
				{
					// The dialog decides what the button's result does (validation first), so the
					// result is kept here instead of closing the form by itself.
					if ( button.DialogResult != DialogResult.None )
					{
						mButtonResults[button] = button.DialogResult;
						button.DialogResult = DialogResult.None;
					}
					button.Click += OnButtonClick;
				}
				else if ( c is CheckBox )
				{
					( (CheckBox)c ).CheckedChanged += OnValueChanged;
				}
				else if ( c is RadioButton )
				{
					( (RadioButton)c ).CheckedChanged += OnValueChanged;
				}
				else if ( c is TextBoxBase )
				{
					c.TextChanged += OnValueChanged;
					c.Leave += OnTextLeave;
				}

				HookControls( c );
			}
		}

		private void OnButtonClick( object sender, EventArgs e )
		{
			Control c = (Control)sender;
			if ( !PrepareClick( c ) )
			{
				return;
			}

			bool handled = OnControlClicked( c );
			if ( !RootDialog.mClosing )
			{
				DefaultClick( c, handled );
			}
		}

		private void OnValueChanged( object sender, EventArgs e )
		{
			Control c = (Control)sender;
			RadioButton radio = c as RadioButton;
			if ( mLoading || ( radio != null && !radio.Checked ) )
			{
				return;
			}

			// A radio button reports the bound group it belongs to.
			if ( radio != null && !IsBound( c ) && c.Parent != null && IsBound( c.Parent ) )
			{
				c = c.Parent;
			}

			OnSelectedIndexChanged( c );
			OnUpdateUI( c );
		}

		private void OnTextLeave( object sender, EventArgs e )
		{
			OnTextEditingEnded( (Control)sender );
		}

		private void RunBackgroundThread()
		{
			try
			{
				OnDoBackgroundThreadTask( EventArgs.Empty );
			}
			catch ( Exception ex )
			{
				ExecContext.LastException = ex;
				ExecContext.LogException( "Background task failed: {0}", ex.Message );
			}

			try
			{
				RootDialog.BeginInvoke( new Action( FinishBackgroundThread ) );
			}
			catch ( InvalidOperationException )
			{
				// The dialog was closed while the work ran: nobody waits for the result.
			}
		}

		private void FinishBackgroundThread()
		{
			if ( mBackgroundTimer != null )
			{
				mBackgroundTimer.Dispose();
				mBackgroundTimer = null;
			}
			mBackgroundThreadRunning = false;

			if ( IsDisposed || !RootDialog.Visible )
			{
				return;
			}

			// Mono drops what a BeginInvoke'd call throws, so it is reported as WinForms reports
			// a UI thread exception.
			try
			{
				if ( mWizard == null || mWizard.BackgroundThreadFinished( this ) )
				{
					OnBackgroundThreadFinished( EventArgs.Empty );
				}
			}
			catch ( Exception ex )
			{
				System.Windows.Forms.Application.OnThreadException( ex );
			}
		}

		private void OnBackgroundTimerTick( object sender, EventArgs e )
		{
			ProgressBar bar = ProgressBar;
			if ( bar != null && bar.Style != ProgressBarStyle.Marquee )
			{
				bar.Value = bar.Value >= bar.Maximum ? bar.Minimum : Math.Min( bar.Maximum, bar.Value + bar.Step );
			}
		}

		#endregion Private methods
	}
}
