using System;

namespace TELTATRO.CoreKit
{
	#region Command

	/// <summary>
	/// A command sent to a responder through the CommandRouter. DefaultArgument is handed to the
	/// responder when the command is invoked without an argument.
	/// </summary>
	public class Command
	{
		public object DefaultArgument { get; set; }
	}

	/// <summary>
	/// Asks the responder (the program's primary editor) to exit the program. A true argument
	/// asks it to exit without prompting.
	/// </summary>
	public class FileExitCommand : Command
	{
	}

	#endregion Command

	#region IResponder

	/// <summary>
	/// An object that carries out commands, e.g. a program's main window.
	/// </summary>
	public interface IResponder
	{
		/// <returns>true when the command was handled.</returns>
		bool HandleCommand( object sender, Command command, object argument );
	}

	#endregion IResponder

	#region CommandRouter

	/// <summary>
	/// Routes commands to responders. While a command runs it is the CurrentCommand, so code that
	/// would otherwise interrupt the user (e.g. a warning box) can see that a command is in
	/// progress.
	/// </summary>
	public static class CommandRouter
	{
		/// <summary>The command being invoked, null when none is.</summary>
		public static Command CurrentCommand { get; private set; }

		/// <summary>
		/// Hands the command to the responder; a null argument is replaced by the command's
		/// DefaultArgument. Returns whether the responder handled it (false without a responder).
		/// </summary>
		public static bool TryInvoke( IResponder responder, object sender, Command command, object argument )
		{
			if ( responder == null || command == null )
				return false;

			Command previous = CurrentCommand;
			CurrentCommand = command;
			try
			{
				return responder.HandleCommand( sender, command, argument ?? command.DefaultArgument );
			}
			finally
			{
				CurrentCommand = previous;
			}
		}
	}

	#endregion CommandRouter
}
