namespace Oblatix.ManicTime.Server.ActiveDirectory;

/// <summary>
/// Active Directory access; registered on Windows only.
/// </summary>
public interface IActiveDirectoryApi
{
}
