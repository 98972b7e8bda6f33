using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Mediator
{
	/// <summary>
	/// Resolved from services per request type by MapRemoteRequests.
	/// </summary>
	public interface IRequestHandler<in TRequest, TResponse>
	{
		Task<TResponse> HandleAsync(TRequest request, CancellationToken cancellationToken);
	}
}
