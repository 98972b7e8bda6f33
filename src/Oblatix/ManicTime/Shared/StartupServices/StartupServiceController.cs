/*
 * Runs a fixed snapshot of the services one after another. StartAsync runs in registration order
 * and StopAsync in reverse, so the last service started is the first stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.StartupServices
{
	/// <summary>
	/// Starts the registered startup services in order and stops them in reverse order.
	/// </summary>
	public class StartupServiceController
	{
		private readonly IStartupService[] _services;

		public StartupServiceController(IEnumerable<IStartupService> services)
		{
			_services = services.ToArray();
		}

		public async Task StartAllServicesAsync(CancellationToken cancellationToken)
		{
			// Each start is awaited before the next; an exception ends the loop and leaves later
			// services unstarted.
			foreach (IStartupService service in _services)
			{
				await service.StartAsync(cancellationToken).ConfigureAwait(false);
			}
		}

		public async Task StopAllServicesAsync(TimeSpan timeout, CancellationToken cancellationToken)
		{
			using CancellationTokenSource timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			// One deadline covers the whole stop sequence, not each service, and the caller's
			// token can cancel it earlier.
			timeoutSource.CancelAfter(timeout);
			foreach (IStartupService service in _services.Reverse())
			{
				await service.StopAsync(timeoutSource.Token).ConfigureAwait(false);
			}
		}
	}
}
