using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// Facts about the machine's network. A working interface is one that is up and is neither
	/// loopback nor a tunnel.
	/// </summary>
	public static class NetworkHelpers
	{
		#region Fields

		/// <summary>
		/// MAC address prefixes (OUIs) that hypervisors give their virtual network cards: VMware,
		/// VirtualBox, Hyper-V, Parallels, Xen and QEMU/KVM.
		/// </summary>
		private static readonly string[] smVirtualMachinePrefixes =
		{
			"000569", "000C29", "001C14", "005056",
			"080027", "0A0027",
			"00155D",
			"001C42",
			"00163E",
			"525400"
		};

		#endregion Fields

		/// <summary>The first IPv4 address of a working interface, else the loopback address.</summary>
		public static string GetIPAddress()
		{
			IPAddress address = WorkingInterfaces()
				.SelectMany( n => n.GetIPProperties().UnicastAddresses )
				.Select( a => a.Address )
				.FirstOrDefault( a => a.AddressFamily == AddressFamily.InterNetwork );
			return ( address ?? IPAddress.Loopback ).ToString();
		}

		/// <summary>The machine's DNS domain; when it has none, the user's domain (or machine name).</summary>
		public static string GetNetworkDomainName()
		{
			string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			// Linux reports an unset domain as "(none)".
			if ( string.IsNullOrEmpty( domain ) || domain == "(none)" )
				domain = Environment.UserDomainName;
			return domain;
		}

		/// <summary>The physical address of the first working interface as hex digits; empty when none.</summary>
		public static string GetMACAddress()
		{
			NetworkInterface card = WorkingInterfaces().FirstOrDefault();
			return card == null ? string.Empty : card.GetPhysicalAddress().ToString();
		}

		/// <summary>Whether the first working interface is a hypervisor's virtual card (by its MAC prefix).</summary>
		public static bool IsVirtualMachine()
		{
			string mac = GetMACAddress();
			return smVirtualMachinePrefixes.Any( prefix => mac.StartsWith( prefix, StringComparison.OrdinalIgnoreCase ) );
		}

		public static bool HasWorkingNetworkInterface()
		{
			return WorkingInterfaces().Any();
		}

		internal static IEnumerable<NetworkInterface> WorkingInterfaces()
		{
			return NetworkInterface.GetAllNetworkInterfaces()
				.Where( n => n.OperationalStatus == OperationalStatus.Up
						  && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
						  && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel );
		}
	}
}
