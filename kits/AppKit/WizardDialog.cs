using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// A dialog that shows its pages one at a time under a heading, with Back, Next, Finish and
	/// Cancel. Pages are added by name (the first one added shows first); the shown page names
	/// the page Next leads to with SetNextPage (none: Finish is offered instead). Next and Finish
	/// validate the page (its OnValidateInput, then OnValidatePageInput, whose base saves the page
	/// to the AcceptPropertyBag); Back validates too, with IsGoingBack set, and returns to the
	/// page shown before. Finish then goes to OnControlClicked(AcceptButton) and, unless that
	/// handles it, accepts the wizard and closes it with OK.
	/// </summary>
	public class WizardDialog : Dialog
	{
		#region Fields

		private const int ChromeHeight = 110;

		private readonly Dictionary<string, Dialog> mPages = new Dictionary<string, Dialog>();
		private readonly Stack<Dialog> mHistory = new Stack<Dialog>();
		private readonly Label mHeading = new Label();
		private readonly Label mSubheading = new Label();
		private readonly PictureBox mIcon = new PictureBox();
		private readonly Panel mPagePanel = new Panel();
		private readonly CheckBox mShowCheckBox = new CheckBox();
		private readonly Button mBack = new Button();
		private readonly Button mNext = new Button();
		private readonly Button mFinish = new Button();
		private readonly Button mCancel = new Button();
		private string mFirstPage;
		private Dialog mCurrentPage;
		private string mNextPage;
		private bool mGoingBack;
		private bool mCancelEnabled = true;
		private bool mShown;

		#endregion Fields

		#region Constructors

		public WizardDialog()
		{
			Panel header = new Panel();
			header.Dock = DockStyle.Top;
			header.Height = 60;
			header.BackColor = SystemColors.Window;

			mIcon.Dock = DockStyle.Right;
			mIcon.Width = 60;
			mIcon.SizeMode = PictureBoxSizeMode.CenterImage;

			mHeading.Dock = DockStyle.Top;
			mHeading.Height = 28;
			mHeading.Padding = new Padding( 12, 10, 0, 0 );
			mHeading.Font = new Font( Font, FontStyle.Bold );

			mSubheading.Dock = DockStyle.Fill;
			mSubheading.Padding = new Padding( 24, 2, 0, 0 );

			header.Controls.Add( mSubheading );
			header.Controls.Add( mHeading );
			header.Controls.Add( mIcon );

			FlowLayoutPanel footer = new FlowLayoutPanel();
			footer.Dock = DockStyle.Bottom;
			footer.Height = 46;
			footer.FlowDirection = FlowDirection.RightToLeft;
			footer.Padding = new Padding( 6, 10, 6, 6 );

			InitButton( mCancel, SharedStrings.DialogCancel, footer );
			InitButton( mFinish, "Finish", footer );
			InitButton( mNext, "Next >", footer );
			InitButton( mBack, "< Back", footer );

			mShowCheckBox.Text = "Show at startup";
			mShowCheckBox.AutoSize = true;
			mShowCheckBox.Margin = new Padding( 3, 6, 24, 3 );
			footer.Controls.Add( mShowCheckBox );

			mPagePanel.Dock = DockStyle.Fill;

			Controls.Add( mPagePanel );
			Controls.Add( NewSeparator( DockStyle.Top ) );
			Controls.Add( header );
			Controls.Add( NewSeparator( DockStyle.Bottom ) );
			Controls.Add( footer );

			AcceptButton = mFinish;
			CancelButton = mCancel;
			MaximizeBox = false;
			MinimizeBox = false;
			ClientSize = new Size( 480, ChromeHeight + 200 );
		}

		#endregion Constructors

		#region Properties

		public string WizardHeading
		{
			get { return mHeading.Text; }
			set { mHeading.Text = value; }
		}

		public string WizardSubheading
		{
			get { return mSubheading.Text; }
			set { mSubheading.Text = value; }
		}

		public Image WizardIcon
		{
			get { return mIcon.Image; }
			set { mIcon.Image = value; }
		}

		/// <summary>An unchecked check box beside the buttons, for the host's own use.</summary>
		public CheckBox ShowCheckBox
		{
			get { return mShowCheckBox; }
		}

		public Button NextButton
		{
			get { return mNext; }
		}

		public Button BackButton
		{
			get { return mBack; }
		}

		/// <summary>What Finish is to do; the shown page sets it for the wizard's OnControlClicked.</summary>
		public string FinishAction { get; set; }

		/// <summary>True while Back leaves the page (during its validation and the switch).</summary>
		public bool IsGoingBack
		{
			get { return mGoingBack; }
		}

		private bool Busy
		{
			get { return mCurrentPage != null && mCurrentPage.IsBackgroundThreadRunning; }
		}

		#endregion Properties

		#region Public methods

		/// <summary>Adds the page under the name; the window grows to fit it.</summary>
		public void AddPage( Dialog page, string name )
		{
			Size size = new Size( Math.Max( page.ClientSize.Width, page.MinimumSize.Width ),
				Math.Max( page.ClientSize.Height, page.MinimumSize.Height ) );

			page.Wizard = this;
			page.TopLevel = false;
			page.FormBorderStyle = FormBorderStyle.None;
			page.Dock = DockStyle.Fill;
			page.Visible = false;
			mPages[name] = page;
			mPagePanel.Controls.Add( page );

			if ( mFirstPage == null )
			{
				mFirstPage = name;
			}

			ClientSize = new Size( Math.Max( ClientSize.Width, size.Width ),
				Math.Max( ClientSize.Height, size.Height + ChromeHeight ) );
		}

		/// <summary>Names the page Next leads to; null offers Finish instead.</summary>
		public void SetNextPage( string name )
		{
			mNextPage = name;
			UpdateNextButtons();
		}

		/// <summary>Shows the named page without validating the shown one or recording it for Back.</summary>
		public void SelectPage( string name )
		{
			ShowPage( GetPage( name ) );
		}

		public void ClearPageHistory()
		{
			mHistory.Clear();
			mBack.Enabled = false;
		}

		/// <summary>Validates the shown page and shows the next one; nothing when there is none.</summary>
		public void GoNext()
		{
			if ( mNextPage == null || Busy )
			{
				return;
			}

			Dialog next = GetPage( mNextPage );
			if ( !ValidatePage() )
			{
				return;
			}

			if ( mCurrentPage != null )
			{
				mHistory.Push( mCurrentPage );
			}
			ShowPage( next );
			OnAfterGoNext( EventArgs.Empty );
		}

		public void EnableCancelButton( bool enable )
		{
			mCancelEnabled = enable;
			mCancel.Enabled = enable;
		}

		/// <summary>Runs when a page is left by Next, Back or Finish, after the page's own validation.</summary>
		public virtual void OnValidatePageInput( Dialog sender, CancelEventArgs e )
		{
			if ( !e.Cancel )
			{
				sender.SaveToPropertyBag( AcceptPropertyBag );
			}
		}

		#endregion Public methods

		#region Virtual methods

		protected virtual void OnAfterGoNext( EventArgs e )
		{
		}

		protected virtual void OnAfterGoBack( EventArgs e )
		{
		}

		#endregion Virtual methods

		#region Overrides

		internal override void ActivateDialog()
		{
			base.ActivateDialog();

			if ( mCurrentPage != null || mFirstPage != null )
			{
				ShowPage( mCurrentPage ?? GetPage( mFirstPage ) );
			}
		}

		internal override void ShowDialogVisible()
		{
			mShown = true;
			base.ShowDialogVisible();

			if ( mCurrentPage != null && mCurrentPage.Visible )
			{
				mCurrentPage.ShowDialogVisible();
			}
		}

		internal override bool PrepareClick( Control c )
		{
			return c != mFinish || ValidatePage();
		}

		internal override void DefaultClick( Control c, bool handled )
		{
			if ( handled )
			{
				return;
			}

			if ( c == mNext )
			{
				GoNext();
			}
			else if ( c == mBack )
			{
				GoBack();
			}
			else
			{
				base.DefaultClick( c, handled );
			}
		}

		protected override void OnFormClosed( FormClosedEventArgs e )
		{
			if ( mCurrentPage != null )
			{
				mCurrentPage.DeactivateDialog();
			}
			base.OnFormClosed( e );
		}

		#endregion Overrides

		#region Internal methods

		internal void UpdateButtons()
		{
			mBack.Enabled = !Busy && mHistory.Count > 0;
			UpdateNextButtons();
		}

		/// <returns>false when the page is no longer shown.</returns>
		internal bool BackgroundThreadFinished( Dialog page )
		{
			if ( page != mCurrentPage )
			{
				return false;
			}

			UpdateButtons();
			if ( !page.Visible )
			{
				page.Visible = true;
				page.ShowDialogVisible();
			}
			return true;
		}

		#endregion Internal methods

		#region Private methods

		private void GoBack()
		{
			if ( mHistory.Count == 0 || Busy )
			{
				return;
			}

			mGoingBack = true;
			try
			{
				if ( !ValidatePage() )
				{
					return;
				}
				ShowPage( mHistory.Pop() );
			}
			finally
			{
				mGoingBack = false;
			}
			OnAfterGoBack( EventArgs.Empty );
		}

		private bool ValidatePage()
		{
			if ( mCurrentPage == null )
			{
				return true;
			}

			CancelEventArgs e = new CancelEventArgs();
			mCurrentPage.ValidateInput( e );
			if ( !e.Cancel )
			{
				OnValidatePageInput( mCurrentPage, e );
			}
			return !e.Cancel;
		}

		private void ShowPage( Dialog page )
		{
			if ( mCurrentPage != null && mCurrentPage != page )
			{
				mCurrentPage.DeactivateDialog();
				mCurrentPage.Visible = false;
			}

			mCurrentPage = page;
			mNextPage = null;
			page.InitializeDialog();
			UpdateButtons();

			page.Visible = !( page.DelayVisibility && page.EnableBackgroundThread );
			page.ActivateDialog();

			if ( mShown && page.Visible )
			{
				page.ShowDialogVisible();
			}
		}

		private Dialog GetPage( string name )
		{
			Dialog page;
			if ( name == null || !mPages.TryGetValue( name, out page ) )
			{
				throw new ArgumentException( string.Format( "The wizard has no page named '{0}'.", name ) );
			}
			return page;
		}

		private void UpdateNextButtons()
		{
			mNext.Enabled = !Busy && mNextPage != null;
			mFinish.Enabled = !Busy && mNextPage == null;
			mCancel.Enabled = mCancelEnabled;
		}

		private static void InitButton( Button button, string text, Control parent )
		{
			button.Text = text;
			button.Size = new Size( 80, 25 );
			parent.Controls.Add( button );
		}

		private static Label NewSeparator( DockStyle dock )
		{
			Label line = new Label();
			line.Dock = dock;
			line.Height = 2;
			line.BorderStyle = BorderStyle.Fixed3D;
			return line;
		}

		#endregion Private methods
	}
}
