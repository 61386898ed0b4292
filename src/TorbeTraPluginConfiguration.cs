/*
 * A plain holder of settings with no checks and no defaults beyond the type defaults: null for the
 * strings, Version and Url, zero for the two ints and DateTime.MinValue for ReleaseDate.
 */
using System;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// The settings a host gives a plugin's license controller.
	/// </summary>
	public class TorbeTraPluginConfiguration
	{
		public Version Version { get; set; }
		public string RegistryRoot { get; set; }
		public string Product { get; set; }
		public string ProductTitle { get; set; }
		public string ProductCode { get; set; }
		public string Company { get; set; }
		public string KeyVersion { get; set; }
		public DateTime ReleaseDate { get; set; }
		public int TrialVersion { get; set; }
		public int TrialLength { get; set; }
		public Url WizardResourceFile { get; set; }
		public string TrialLimitations { get; set; }
	}
}
