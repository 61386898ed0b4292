namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// The purchase page to open. The license controller and the plugin controller name the same
	/// pages two ways; the second spelling is the same value.
	/// </summary>
	public enum PurchaseMessageType
	{
		ProductNotActivated,
		ProductNotLicensed,
		MaintenanceRenewal,
		MaintenanceExpired,
		NoMaintenance,
		SubscriptionRenewal,
		SubscriptionExpired,
		EvaluationExpiring,
		EvaluationExpired,

		BuyProductPage = ProductNotActivated,
		BuyProductPromotionPage = ProductNotLicensed,
		ProductMaintenanceRenewalPage = MaintenanceRenewal,
		ProductMaintenanceExpiredPage = MaintenanceExpired,
		ZeroMaintenancePage = NoMaintenance,
		ProductSubscriptionRenewalPage = SubscriptionRenewal,
		ProductSubscriptionExpiredPage = SubscriptionExpired,
		ProductEvaluationExpiringPage = EvaluationExpiring,
		ProductEvaluationExpiredPage = EvaluationExpired
	}
}
