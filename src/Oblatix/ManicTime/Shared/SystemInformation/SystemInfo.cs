namespace Oblatix.ManicTime.Shared.SystemInformation
{
	public class SystemInfo
	{
		public static SystemInfo Current { get; } = new SystemInfo();

		/// <summary>
		/// Falls back to all zeros when the assembly carries no version.
		/// </summary>
		public string ApplicationVersionString => typeof(SystemInfo).Assembly.GetName().Version?.ToString() ?? "0.0.0.0";
	}
}
