namespace TELTATRO.CommonInterfacesKit
{
	/// <summary>
	/// The license controller of a plugin, as the programs that load plugins know it. The kit
	/// calls no member through it.
	/// </summary>
	public interface IPluginLicenseController
	{
	}
}
