namespace TELTATRO.ActivationCommonKit
{
	/// <summary>
	/// The activation server's answer to a floating-session request: the code, the session's ID,
	/// the ping rate (milliseconds) and the ping timeout (minutes) the session must keep.
	/// </summary>
	public class SessionResponse
	{
		#region Properties

		public SessionRequestCode Code { get; set; }
		public int SessionID { get; set; }
		public int PingRate { get; set; }
		public int PingTimeouts { get; set; }

		#endregion
	}

	#region Enums

	/// <summary>
	/// Code of a session answer. 0, the default, is Unknown; OK/Success and
	/// LicenseKeyInvalid/InvalidKey are two spellings of one value each.
	/// </summary>
	public enum SessionRequestCode
	{
		Unknown = 0,
		OK,
		LicenseKeyInvalid,
		ProductNotLicensed,
		ProductKeyDisabled,
		ProductNotActivated,
		InsufficientSessions,

		Success = OK,
		InvalidKey = LicenseKeyInvalid,
	}

	#endregion
}
