using System;

namespace Oblatix.ManicTime.Shared.Runtime
{
	public class ServerRuntimeContext
	{
		public ServerRuntimeContext(TimeProvider timeProvider)
		{
			TimeProvider = timeProvider;
		}

		/// <summary>
		/// The clock the services use.
		/// </summary>
		public TimeProvider TimeProvider { get; }
	}
}
