/*
 * The two host kinds that HostEnvironment.Type can hold.
 */
namespace Oblatix.ManicTime.Shared.Runtime
{
	public enum HostEnvironmentType
	{
		Console,
		WindowsService
	}
}
