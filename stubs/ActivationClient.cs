// Stand-in for the client of the activation web server (compiled into ActivationCommonKit).
// That server is a licence server that can't be had, so this client opens no connection and
// always refuses: activations answer ProductKeyInvalid with no activation code, session
// requests answer LicenseKeyInvalid, the other calls answer false or No. Nothing makes it grant.
using System;
using System.Net;
using System.Threading.Tasks;
using TELTATRO.CoreKit;

namespace TELTATRO.ActivationCommonKit
{
	public class ActivationClient : IDisposable
	{
		#region Members

		private readonly string mPath;
		private WebProxy mProxy;

		#endregion
		#region Constructors

		public ActivationClient(string url, WebProxy proxy)
		{
			mPath = url;
			mProxy = proxy;
		}

		#endregion
		#region Properties

		/// <summary>
		/// The URL the client was made with.
		/// </summary>
		public string Path
		{
			get { return mPath; }
		}

		#endregion
		#region Connection

		public void ReinitializeClient(WebProxy proxy)
		{
			mProxy = proxy;
		}

		public void Dispose()
		{
			mProxy = null;
		}

		#endregion
		#region Activation

		public Task<AppActivation> ActivateProduct(string licenseKey, string productCode, UpdateVersion version, string machineID, string machineName,
		                                           string domain, string email, string firstName, string lastName, string ipAddress, int requestVersion)
		{
			return Refuse();
		}

		public Task<AppActivation> ValidateActivation(string licenseKey, string productCode, UpdateVersion version, string machineID, string machineName,
		                                              string domain, string email, string firstName, string lastName, string ipAddress)
		{
			return Refuse();
		}

		public Task<AppActivation> IsPulseKeyValid(string licenseKey)
		{
			return Refuse();
		}

		public Task<bool> ReleaseProductActivation(string licenseKey, string productCode, string machineID, string domain, int major, int minor)
		{
			return Task.FromResult( false );
		}

		public Task<CanProductActivateResponseTypes> CanActivateProduct(string licenseKey, string productCode, int major, int minor)
		{
			return Task.FromResult( CanProductActivateResponseTypes.No );
		}

		public Task<bool> RegisterUser(string licenseKey, string productCode, int major, int minor, string title, string firstName, string lastName,
		                               string middleInitial, string email, string address1, string address2, string city, string state, string zip,
		                               string country, string company, string phone)
		{
			return Task.FromResult( false );
		}

		private static Task<AppActivation> Refuse()
		{
			return Task.FromResult( new AppActivation { Status = ActivationStatusCode.ProductKeyInvalid } );
		}

		#endregion
		#region Sessions

		public Task<SessionResponse> RequestSession(string licenseKey, string productCode, int major, int minor, string machineID)
		{
			return Task.FromResult( new SessionResponse { Code = SessionRequestCode.LicenseKeyInvalid } );
		}

		public Task<bool> ReleaseSession(string licenseKey, string productCode, int major, int minor, string machineID, int sessionID)
		{
			return Task.FromResult( false );
		}

		public Task<bool> ValidateActiveSession(string licenseKey, string productCode, int major, int minor, string machineID, int sessionID)
		{
			return Task.FromResult( false );
		}

		public Task<bool> SessionPing(string licenseKey, string productCode, int major, int minor, string machineID, int sessionID)
		{
			return Task.FromResult( false );
		}

		#endregion
	}
}
