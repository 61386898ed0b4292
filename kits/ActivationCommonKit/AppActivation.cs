using System;

namespace TELTATRO.ActivationCommonKit
{
	/// <summary>
	/// The activation server's answer to an activation request. ActivationCode holds the
	/// activation XML (see ActivationCode) when the server granted one; nothing in it counts
	/// until its signature verifies.
	/// </summary>
	public class AppActivation
	{
		#region Properties

		public ActivationStatusCode Status { get; set; }
		public string ActivationCode { get; set; }
		public int? WarnSubscriptionDaysLeft { get; set; }
		public int? EvaluationOnlineActivationChecks { get; set; }
		public DateTime? ExpiredDate { get; set; }

		#endregion
		#region Constructors

		public AppActivation()
		{
		}

		#endregion
	}

	#region Enums

	/// <summary>
	/// Status of an activation answer. Callers spell several values two ways (the plain names and
	/// the Status* names); the second spelling is an alias of the same value. 0, the default, is
	/// the server error, so an answer never filled in grants nothing.
	/// </summary>
	public enum ActivationStatusCode
	{
		WebConnectionFailed = 0,
		Activated,
		Trial,
		TrialAlreadyStarted,
		ProductNotFound,
		ProductKeyDisabled,
		ProductKeyInvalid,
		ProductKeyNotEntitled,
		ProductKeyNotStarted,
		KeyExpired,
		EvaluationKeyExpired,
		NoActivationForThisMachine,
		ProductActivationsExpired,
		DomainActivationsExpired,
		WebServiceNotFound,
		TrialExtendingKeyInvalid,
		TrialExtendingKeyAlreadyUsed,
		TrialExtendingKeyExpired,
		MachineIdNotFound,
		ProductVersionNotFound,
		ActivationCodeNotFound,
		MaintenanceExpired,
		ProductKeyHasNoMaintenance,
		EvaluationProductReleaseAfterExpiration,
		SubscriptionProductReleaseAfterExpiration,
		FloatingRequiredInternetAccess,
		FloatingFlotSeatError,
		ActivationCodeInvalid,
		ActivationSystemClockError,

		Ok = Activated,
		StatusActivationComplete = Activated,
		EvaluationApproved = Trial,
		StatusServerError = WebConnectionFailed,
		StatusProductNotAvailable = ProductNotFound,
		ProductCodeFailure = ProductNotFound,
		StatusIPActivationProhibited = ProductKeyDisabled,
		StatusInvalidKey = ProductKeyInvalid,
		StatusInvalidProduct = ProductKeyNotEntitled,
		StatusLicenseDisabled = ProductKeyNotStarted,
		StatusSubscriptionKeyExpired = KeyExpired,
		StatusEvaluationKeyExpired = EvaluationKeyExpired,
		StatusNotActivated = NoActivationForThisMachine,
		StatusActivationKeyTimeLimit = ProductActivationsExpired,
		StatusActivationKeyDomainTimeLimit = DomainActivationsExpired,
		StatusServerLost = WebServiceNotFound,
		StatusTrialExtensionError = TrialExtendingKeyInvalid,
		StatusTrialExtensionUsed = TrialExtendingKeyAlreadyUsed,
		StatusTrialExtensionExpired = TrialExtendingKeyExpired,
		StatusInvalidMachineID = MachineIdNotFound,
		StatusInvalidVersion = ProductVersionNotFound,
		ProductVersionFailure = ProductVersionNotFound,
		StatusBadActivatationCode = ActivationCodeNotFound,
		StatusProductNotUnderActiveMaintenance = MaintenanceExpired,
		StatusProductMaintenanceExpired = ProductKeyHasNoMaintenance,
		StatusEvaluationKeyNotValid = EvaluationProductReleaseAfterExpiration,
		StatusSubscriptionKeyNotValid = SubscriptionProductReleaseAfterExpiration,
	}

	/// <summary>
	/// The server's answer to whether a key may activate a product version. NotSet means no
	/// answer came.
	/// </summary>
	public enum CanProductActivateResponseTypes
	{
		NotSet = 0,
		Yes,
		No,
	}

	#endregion
}
