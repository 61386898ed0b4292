using System;

namespace TELTATRO.CoreKit
{
	#region ILicenseController

	/// <summary>The license state that a license user interface reads and sets.</summary>
	public interface ILicenseController
	{
		bool InTrial { get; set; }

		bool InFreeReview { get; set; }

		bool IsActivated { get; }
	}

	#endregion ILicenseController

	#region ILicenseUIController

	/// <summary>The user interface of the licensing: the license wizard and error messages.</summary>
	public interface ILicenseUIController
	{
		/// <summary>Runs the license wizard over refw; true when the program may run.</summary>
		bool RunDialog( object refw );

		/// <param name="refw">The owner window, or a prepared message box, or null.</param>
		/// <param name="activationError">The activation status that caused the error.</param>
		void ShowErrorDialog( string errorMessage, object refw, object activationError );
	}

	#endregion ILicenseUIController

	#region ILicenseErrorDetailsProvider

	/// <summary>
	/// Marks a license controller that explains activation errors (by its
	/// GetActivationErrorMessage, whose status type lives in a kit above this one).
	/// </summary>
	public interface ILicenseErrorDetailsProvider
	{
	}

	#endregion ILicenseErrorDetailsProvider
}
