// The namespace of the kit's generated resources, which four pages import; the kit has none.
namespace TELTATRO.LicensingKit.Properties
{
}
