// Stand-in for Syncfusion.Licensing (package not served: paid licence). The licence check stays in
// force: registration accepts no key, so nothing is ever registered as licensed.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Refuses every key: nothing is registered.</summary>
        public static void RegisterLicense(string licenseKey) { }
    }
}
