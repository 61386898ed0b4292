using System;

namespace TELTATRO.CommonInterfacesKit
{
	/// <summary>
	/// The license controller of a plugin, as its host program uses it: check the license, run
	/// the activation, and hold a floating session while the plugin runs.
	/// </summary>
	public interface IPluginLicenseController
	{
		bool IsActivated { get; }

		bool InTrial { get; }

		bool CheckLicense();

		/// <param name="trialLimitations">Shown in the wizard's header when the plugin runs in trial.</param>
		bool ActivatePlugin( string trialLimitations );

		/// <summary>Holds a floating session until the returned object is disposed.</summary>
		IDisposable RequestSession( Action sessionTimedOut );
	}
}
