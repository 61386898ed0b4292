using System;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// The saved proxy settings: one element whose attributes hold the values, in a file beside the
	/// license data file. A missing or unreadable file reads as no proxy.
	/// </summary>
	public class ProxyDataFile
	{
		private XmlDocument mDocument = new XmlDocument();
		private IUrl mSourceUrl = new Url("common:Proxy.mcdat");

		public ProxyDataFile()
		{
			mDocument.InnerXml = "<proxy />";
			if (mSourceUrl.DoesFileExist())
			{
				try
				{
					XmlDocumentWrapper.Load(mDocument, mSourceUrl);
				}
				catch
				{
					mDocument.InnerXml = "<proxy />";
				}
			}
		}

		public IUrl SourceUrl
		{
			get { return mSourceUrl; }
		}

		public bool IsDirty { get; private set; }

		public bool UseProxyConnection
		{
			get { return GetString("UseProxyConnection") == bool.TrueString; }
		}

		public bool EnableAuthentication
		{
			get { return GetString("EnableAuthentication") == bool.TrueString; }
		}

		public string Address
		{
			get { return GetString("Address"); }
		}

		public string Port
		{
			get { return GetString("Port"); }
		}

		public string Username
		{
			get { return GetString("Username"); }
			set { SetString("Username", value); }
		}

		public string Password
		{
			get { return GetString("Password"); }
			set { SetString("Password", value); }
		}

		/// <summary>
		/// Takes the proxy keys of a wizard's bag. Their flags may be booleans or their text.
		/// Credentials are kept only when the bag asks to save them.
		/// </summary>
		public void SetFromPropertyBag(PropertyBag bag)
		{
			bool enableAuthentication = Convert.ToBoolean(bag["ProxyEnableAuthentication"]);
			bool saveCredentials = enableAuthentication && Convert.ToBoolean(bag["SaveCredentials"]);

			SetString("UseProxyConnection", Convert.ToBoolean(bag["UseProxyConnection"]).ToString());
			SetString("Address", bag.GetString("ProxyAddress"));
			SetString("Port", bag.GetString("ProxyPort"));
			SetString("EnableAuthentication", enableAuthentication.ToString());
			Username = saveCredentials ? bag.GetString("ProxyUsername") : string.Empty;
			Password = saveCredentials ? bag.GetString("ProxyPassword") : string.Empty;
		}

		public void Save()
		{
			XmlDocumentWrapper.Save(mDocument, mSourceUrl);
			IsDirty = false;
		}

		private string GetString(string name)
		{
			return mDocument.DocumentElement.GetAttribute(name);
		}

		private void SetString(string name, string value)
		{
			if (GetString(name) != (value ?? string.Empty))
			{
				mDocument.DocumentElement.SetAttribute(name, value ?? string.Empty);
				IsDirty = true;
			}
		}
	}
}
