using System;
using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Shared.Windows
{
	public static class SharedWindowsHelper
	{
		/// <summary>
		/// The NetBIOS domain of the machine's accounts: the domain it is joined to, else the machine name.
		/// </summary>
		[SupportedOSPlatform("windows")]
		public static string GetMachineNetBiosDomain() => Environment.UserDomainName;
	}
}
