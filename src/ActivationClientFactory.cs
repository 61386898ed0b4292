/*
 * Builds an activation client for a fixed server address plus API path, joined with one slash and
 * sent through the given proxy.
 */
using System;
using System.Net;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.ActivationCommonKit;

namespace TELTATRO.LicensingKit
{
    public static class ActivationClientFactory
    {
        public static ActivationClient CreateClient(WebProxy proxy)
        {
            string serverUrl = "https://activation.vendor.example";
            string apiPath = "Web.ProductActivation/";

            return new ActivationClient(String.Format("{0}/{1}", serverUrl, apiPath), proxy);
        }
    }
}
