using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.Users;

/// <summary>
/// Looks up Windows accounts; Windows only.
/// </summary>
public interface IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    WindowsUser? Find(string username);

    [SupportedOSPlatform("windows")]
    WindowsUser? FindBySecurityId(string securityIdentifier);
}
