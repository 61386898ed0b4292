using System;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	#region IUserAssistant

	/// <summary>Asks the user questions.</summary>
	public interface IUserAssistant
	{
		bool ConfirmYesNo( string message );
	}

	#endregion IUserAssistant

	#region SharedStrings

	/// <summary>Captions shared by the dialogs.</summary>
	public static class SharedStrings
	{
		public static string DialogOK
		{
			get { return "OK"; }
		}

		public static string DialogCancel
		{
			get { return "Cancel"; }
		}
	}

	#endregion SharedStrings

	#region UserAssistent

	/// <summary>
	/// Tells the user things and asks questions in message boxes owned by a control. Message (or
	/// Format) sets the text that the next box shows.
	/// A host or a test that must answer the boxes without a person sets Responder: while it is
	/// set, no box is shown and Responder answers with the text and the buttons the box would have
	/// had. LastMessage keeps the text of the last box, shown or answered.
	/// </summary>
	public class UserAssistent : IUserAssistant
	{
		#region Fields

		/// <summary>When set, answers every box instead of showing it (for hosts and tests).</summary>
		public static Func<string, MessageBoxButtons, DialogResult> Responder;

		/// <summary>The text of the last box, shown or answered by Responder.</summary>
		public static string LastMessage;

		private Control mOwner;
		private string mMessage;

		#endregion Fields

		#region Constructors

		public UserAssistent()
		{
		}

		public UserAssistent( Control owner )
		{
			mOwner = owner;
		}

		#endregion Constructors

		#region Properties

		public Control Owner
		{
			get { return mOwner; }
			set { mOwner = value; }
		}

		public string Message
		{
			get { return mMessage; }
			set { mMessage = value; }
		}

		#endregion Properties

		#region Methods

		/// <summary>Sets Message to the formatted text; without arguments the text is taken as it is.</summary>
		public void Format( string format, params object[] args )
		{
			mMessage = args == null || args.Length == 0 ? format : string.Format( format, args );
		}

		/// <summary>Shows Message as an error.</summary>
		public void ReportException()
		{
			Show( null, MessageBoxButtons.OK, MessageBoxIcon.Error );
		}

		public void ReportException( string message )
		{
			mMessage = message;
			ReportException();
		}

		public void ReportException( string message, string caption )
		{
			mMessage = message;
			Show( caption, MessageBoxButtons.OK, MessageBoxIcon.Error );
		}

		public void ConfirmOK()
		{
			Show( null, MessageBoxButtons.OK, MessageBoxIcon.Information );
		}

		public void ConfirmOK( string message )
		{
			mMessage = message;
			ConfirmOK();
		}

		/// <returns>true when the user answers Yes.</returns>
		public bool ConfirmYesNo()
		{
			return Show( null, MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes;
		}

		public bool ConfirmYesNo( string message )
		{
			mMessage = message;
			return ConfirmYesNo();
		}

		/// <returns>true when the user answers OK.</returns>
		public bool ConfirmOKCancel()
		{
			return Show( null, MessageBoxButtons.OKCancel, MessageBoxIcon.Question ) == DialogResult.OK;
		}

		/// <summary>
		/// Shows Message in a box owned by the owner's window, on the owner's thread when called
		/// from another thread.
		/// </summary>
		private DialogResult Show( string caption, MessageBoxButtons buttons, MessageBoxIcon icon )
		{
			string text = mMessage ?? string.Empty;
			LastMessage = text;

			if ( Responder != null )
			{
				return Responder( text, buttons );
			}

			Control owner = mOwner != null && !mOwner.IsDisposed && mOwner.IsHandleCreated ? mOwner.TopLevelControl ?? mOwner : null;
			if ( owner != null && owner.InvokeRequired )
			{
				return (DialogResult)owner.Invoke( new Func<DialogResult>( () => Show( caption, buttons, icon ) ) );
			}

			if ( caption == null )
			{
				caption = Application.Shared != null ? Application.Shared.Title : owner != null ? owner.Text : string.Empty;
			}

			return owner != null && owner.Visible
				? MessageBox.Show( owner, text, caption, buttons, icon )
				: MessageBox.Show( text, caption, buttons, icon );
		}

		#endregion Methods
	}

	#endregion UserAssistent
}
