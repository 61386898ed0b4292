using System;
namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Exceptions relating to licensing.
	/// </summary>
	public class LicensingException : Exception
	{
		/// <summary>
		/// Carries only a message; no inner exception is kept.
		/// </summary>
		public LicensingException(string msg) : base(msg) { }
	}
}
