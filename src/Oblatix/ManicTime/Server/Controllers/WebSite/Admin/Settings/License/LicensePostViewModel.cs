/*
 * Request body for saving a license, where LicenseType "license" or "trial" decides whether name
 * and key are used.
 */
using JetBrains.Annotations;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License
{
    [PublicAPI]
    public class LicensePostViewModel
    {
        public string LicenseType { get; set; }
        public string LicenseName { get; set; }
        public string LicenseKey { get; set; }
    }
}
