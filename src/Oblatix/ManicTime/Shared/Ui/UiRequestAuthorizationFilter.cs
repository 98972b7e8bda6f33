using Oblatix.ManicTime.Shared.Mediator;

namespace Oblatix.ManicTime.Shared.Ui
{
	/// <summary>
	/// Answers an <see cref="UiRequestAccess.Authenticated"/> request from a caller that is not signed in with 401.
	/// </summary>
	public class UiRequestAuthorizationFilter : IEndpointFilter
	{
		public async ValueTask<object?> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
		{
			var httpContext = context.HttpContext;
			var requestType = httpContext.RequestServices.GetRequiredService<RequestTypeCache>().GetType((string)httpContext.GetRouteValue("requestName")!);
			if (requestType?.GetCustomAttribute<UiRequestAttribute>(false)?.Access == UiRequestAccess.Authenticated &&
				httpContext.User.Identity?.IsAuthenticated != true)
				return Results.Unauthorized();
			return await next(context).ConfigureAwait(false);
		}
	}
}
