using System.Reflection;

[assembly: AssemblyTitle("TELTATRO.LicensingKit")]

namespace TELTATRO.LicensingKit.Properties
{
}
