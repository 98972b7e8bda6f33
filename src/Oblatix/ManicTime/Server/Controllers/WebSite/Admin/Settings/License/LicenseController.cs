/*
 * Serves the admin license endpoints under ui-api/license: reading the current license, checking a
 * candidate name and key, and saving a new license or switching to trial. The controller resolves
 * three license services from the service provider, and every action first checks the caller's
 * token for Operation.ViewLicensing. Get and Check shape their results into LicenseViewModel and
 * LicenseCheckResult, while Post maps a LicensePostViewModel onto a LicenseKey and hands it to
 * LicenseWriter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Security;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License
{
    [PublicAPI]
    public class LicenseCheckResult
    {
        /// <summary>
        /// Short code for a failed check, such as "Invalid" or "Expired"; it is null on success and
        /// in the shared Null result.
        /// </summary>
        public string ErrorMessage { get; }
        public DateTime? FreeUpgradeExpirationDate { get; }
        public int? Quantity { get; }

        public LicenseCheckResult(string errorMessage, DateTime? freeUpgradeExpirationDate, int? quantity)
        {
            ErrorMessage = errorMessage;
            FreeUpgradeExpirationDate = freeUpgradeExpirationDate;
            Quantity = quantity;
        }

        /// <summary>
        /// The properties are get-only, so the contents of these shared instances cannot change
        /// between requests; Null carries no data and is what Check returns to a caller without the
        /// view permission.
        /// </summary>
        public static LicenseCheckResult Null = new(null, null, null);
        public static LicenseCheckResult InvalidLicenseKey = new("Invalid", null, null);
        public static LicenseCheckResult Expired = new("Expired", null, null);
        public static LicenseCheckResult SHA1NotSupported = new("SHA1NotSupported", null, null);
    }

    [Route("ui-api/license")]
    public class LicenseController : Controller
    {
        private readonly LicenseDataProvider _licenseDataProvider;
        private readonly LicenseResolver _licenseReader;
        private readonly LicenseWriter _licenseWriter;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

        public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
        {
            // GetRequiredService throws if a service is not registered, so a missing registration
            // fails when the controller is built rather than later inside an action.
            _licenseDataProvider = serviceProvider.GetRequiredService<LicenseDataProvider>();
            _licenseReader = serviceProvider.GetRequiredService<LicenseResolver>();
            _licenseWriter = serviceProvider.GetRequiredService<LicenseWriter>();
            _authorizationTokenAccessor = authorizationTokenAccessor;
        }

        [Authorize]
        [HttpGet]
        public LicenseViewModel Get()
        {
            // Without the permission this returns null instead of rejecting the request; Post
            // handles the same check with AssertAuthorized.
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.ViewLicensing))
            {
                return null;
            }

            var license = _licenseReader.ResolveLicense();
            // A license that cannot be resolved also yields null, so the client cannot tell it
            // apart from a missing permission.
            if (license == null)
            {
                return null;
            }

            // A trial exposes only its seat count; name, key and expiry are left unset.
            if (license.LicenseType.Kind == LicenseType.Trial)
            {
                return new LicenseViewModel
                {
                    LicenseType = "trial",
                    Quantity = license.Entitlements.SeatCount
                };
            }

            return new LicenseViewModel
            {
                LicenseType = "license",
                LicenseName = license.LicenseType.Name,
                LicenseKey = license.LicenseType.Value,
                FreeUpgradeExpirationDate = license.Entitlements.ExpiresOn?.ToDateTime(TimeOnly.MinValue),
                Quantity = license.Entitlements.SeatCount,
                LicenseKeyHash = license.Entitlements.Edition
            };
        }

        [Authorize]
        [HttpGet]
        [Route("check")]
        public LicenseCheckResult Check(string licenseName, string licenseKey)
        {
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.ViewLicensing))
            {
                return LicenseCheckResult.Null;
            }

            try
            {
                // Trimming with ?. keeps null input as null while dropping whitespace pasted
                // around a name or key.
                var entitlements = _licenseDataProvider.GetEntitlements(licenseName?.Trim(), licenseKey?.Trim());
                if (entitlements == null)
                    return LicenseCheckResult.InvalidLicenseKey;
                if (entitlements.IsActive)
                    return LicenseCheckResult.Expired;

                return new LicenseCheckResult(null, entitlements.ExpiresOn?.ToDateTime(TimeOnly.MinValue), entitlements.SeatCount);
            }
            catch (SHA1EncryptionNotSupportedException)
            {
                return LicenseCheckResult.SHA1NotSupported;
            }
        }

        [Authorize]
        [HttpPost]
        [UsedImplicitly]
        public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ViewLicensing);

            LicenseKey license;
            // Any type other than "license" or "trial" returns without writing, which leaves the
            // stored license unchanged.
            switch (viewModel.LicenseType)
            {
                case "license":
                    license = LicenseKey.Create(viewModel.LicenseName, viewModel.LicenseKey);
                    break;
                case "trial":
                    // Choosing trial writes LicenseKey.Empty through the same writer.
                    license = LicenseKey.Empty;
                    break;
                default:
                    return;
            }
            await _licenseWriter.WriteAsync(license, cancellationToken);
        }
    }
}
