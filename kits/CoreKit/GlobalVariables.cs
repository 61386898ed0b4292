using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace TELTATRO.CoreKit
{
	#region OperatingSystemInfo

	/// <summary>The machine's network state.</summary>
	public class OperatingSystemInfo
	{
		/// <summary>Whether an up network interface other than loopback or a tunnel exists.</summary>
		public bool HasWorkingNetworkInterface()
		{
			return NetworkHelpers.HasWorkingNetworkInterface();
		}

		/// <summary>
		/// Whether the network is available and a working interface has a gateway to reach beyond
		/// the local network. It doesn't contact any host, so it never waits on the network.
		/// </summary>
		public bool IsConnectedToInternet()
		{
			if ( !NetworkInterface.GetIsNetworkAvailable() )
				return false;

			return NetworkHelpers.WorkingInterfaces()
				.Any( n => n.GetIPProperties().GatewayAddresses
					.Any( g => !g.Address.Equals( IPAddress.Any ) && !g.Address.Equals( IPAddress.IPv6Any ) ) );
		}
	}

	#endregion OperatingSystemInfo

	#region GlobalVariables

	/// <summary>
	/// Values of the running program that the kits share. The host sets the program's title,
	/// version and release date; the license controller sets the trial and free review flags.
	/// </summary>
	public static class GlobalVariables
	{
		public static string ProgramTitle { get; set; }

		/// <summary>The program's title with its full version, e.g. "Product 2.1 Professional".</summary>
		public static string ProgramTitleFullVersion { get; set; }

		/// <summary>The program's version as one number, as the activation server knows it.</summary>
		public static int ProgramVersionValue { get; set; }

		public static DateTime ApplicationReleaseDate { get; set; }

		public static bool InTrial { get; set; }

		public static bool InFreeReview { get; set; }

		public static OperatingSystemInfo OperatingSystem { get; } = new OperatingSystemInfo();

		/// <summary>
		/// The text with accents dropped, other characters outside printable ASCII replaced by '?'
		/// and control characters (line breaks, tabs) by spaces, so any console can show it.
		/// </summary>
		public static string ToConsoleSafeText( string text )
		{
			if ( text == null )
				return null;

			StringBuilder result = new StringBuilder( text.Length );
			foreach ( char c in text.Normalize( NormalizationForm.FormD ) )
			{
				if ( CharUnicodeInfo.GetUnicodeCategory( c ) == UnicodeCategory.NonSpacingMark )
					continue;
				if ( char.IsControl( c ) )
					result.Append( ' ' );
				else
					result.Append( c < 0x7F ? c : '?' );
			}
			return result.ToString();
		}
	}

	#endregion GlobalVariables
}
