/*
 * Process-wide host kind, settable at startup, which starts as Console.
 */
using System;

namespace Oblatix.ManicTime.Shared.Runtime
{
	public static class HostEnvironment
	{
		public static HostEnvironmentType Type { get; set; } = HostEnvironmentType.Console;
	}
}
