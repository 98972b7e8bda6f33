/*
 * The contract for services the controller starts and stops, each call taking a cancellation
 * token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.StartupServices
{
	public interface IStartupService
	{
		Task StartAsync(CancellationToken cancellationToken);

		Task StopAsync(CancellationToken cancellationToken);
	}
}
