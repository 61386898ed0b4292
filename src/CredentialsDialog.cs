using TELTATRO.AppKit;
using System.Windows.Forms;

namespace TELTATRO.LicensingKit {
	public partial class CredentialsDialog : Dialog {
	}
}
