/*
 * Lets UI requests under "ui-api/requests" be authenticated before they are authorized. The
 * remote-request endpoint gets an authorization filter, and a middleware runs authentication first
 * when the named request type asks for it. For each request whose path and route value match, the
 * middleware looks up the request type, reads its UiRequestAttribute and, if an access level is
 * set, authenticates with the default authorization policy. The middleware reads a route value, so
 * it only acts if routing has already matched the endpoint.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Ipc;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Ui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;

namespace Oblatix.ManicTime.Server.Ui
{
	public static class UiConfigurationExtensions
	{
		public static IApplicationBuilder UseUiRequestsAuthentication(this IApplicationBuilder app)
		{
			return app.UseMiddleware<UiRequestAuthenticationMiddleware>();
		}
		public static RouteHandlerBuilder MapUiRequests(this IEndpointRouteBuilder endpoints)
		{
			// The route is registered without a leading slash, while the middleware matches the
			// path "/ui-api/requests", so the two must stay in step.
			return endpoints.MapRemoteRequests("ui-api/requests").AddEndpointFilter<UiRequestAuthorizationFilter>();
		}
	}

	public class UiRequestAuthenticationMiddleware
	{
		private readonly RequestDelegate _next;

		public UiRequestAuthenticationMiddleware(RequestDelegate next)
		{
			_next = next;
		}

		public async Task Invoke(HttpContext context)
		{
			string requestName;
			// Both checks are needed: the route value alone could come from another endpoint, and
			// the path alone says nothing about which request type is being called.
			if (context.GetRouteValue("requestName") is string name && context.Request.Path.StartsWithSegments("/ui-api/requests"))
			{
				requestName = name;
				await AuthenticateUiRequestAsync(context, requestName);
			}

			// The next step always runs, even if authentication did not succeed, because the
			// middleware never short-circuits; any rejection happens further along.
			await _next.Invoke(context);
		}

		private static async Task AuthenticateUiRequestAsync(HttpContext context, string requestName)
		{
			var requestType = context.RequestServices.GetRequiredService<RequestTypeCache>().GetType(requestName);
			// Passing false ignores the attribute on base classes, and an unknown request name
			// gives a null type, so no authentication is done for it.
			var uiRequestAttribute = requestType?.GetCustomAttribute<UiRequestAttribute>(false);
			if (uiRequestAttribute is null ||
				uiRequestAttribute.Access == UiRequestAccess.Unspecified)
			{
				// No required authorization information provided by the attribute, no need to authenticate the request.
				return;
			}

			var authorizationPolicy = await context.RequestServices.GetRequiredService<IAuthorizationPolicyProvider>().GetDefaultPolicyAsync();
			// The returned result is discarded; on success the evaluator replaces context.User
			// with the authenticated principal.
			await context.RequestServices.GetRequiredService<IPolicyEvaluator>().AuthenticateAsync(authorizationPolicy, context);
		}
	}
}
