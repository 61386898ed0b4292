/*
 * Carries the outcome of a session request: a SessionRequestStatus that starts at None, the
 * server's SessionResponse in Request, and an error message.
 */
using TELTATRO.ActivationCommonKit;

namespace TELTATRO.LicensingKit
{
    public class RequestSession
    {
        #region Members
        public SessionRequestStatus Status { get; set; }
        public SessionResponse Request { get; set; }
        public string ErrorMessage { get; set; }
        #endregion
        #region Constructors
        public RequestSession() { }
        #endregion

    }
    #region Enums
    public enum SessionRequestStatus
    {
        None = 0,
        SuccessfulRequest,
        RequestCancelled,
        ErrorOnRequest,
        NoInternetAccess,
    }
    #endregion
}
