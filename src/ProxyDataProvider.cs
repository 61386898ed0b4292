using System.Net;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Gives the saved proxy settings as a proxy for the activation client, without asking for
	/// missing credentials.
	/// </summary>
	public class ProxyDataProvider
	{
		/// <summary>
		/// Null when no proxy is saved or its address is rejected.
		/// </summary>
		public WebProxy GetProxy()
		{
			ProxyDataFile proxyData = new ProxyDataFile();
			if (!proxyData.UseProxyConnection)
				return null;

			int port;
			if (!int.TryParse(proxyData.Port, out port))
				port = 80;

			try
			{
				WebProxy proxy = new WebProxy(proxyData.Address, port);
				if (proxyData.EnableAuthentication && !string.IsNullOrEmpty(proxyData.Username))
					proxy.Credentials = new NetworkCredential(proxyData.Username, proxyData.Password);
				return proxy;
			}
			catch
			{
				return null;
			}
		}
	}
}
