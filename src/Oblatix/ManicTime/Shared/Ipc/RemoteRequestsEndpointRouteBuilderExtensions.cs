using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Mediator;

namespace Oblatix.ManicTime.Shared.Ipc
{
	public static class RemoteRequestsEndpointRouteBuilderExtensions
	{
		/// <summary>
		/// POST {pattern}/{requestName}: the JSON body becomes the request type of that name, its handler answers,
		/// and the response is returned as JSON (both with the controllers' JSON settings). An unknown name gives 404.
		/// </summary>
		public static RouteHandlerBuilder MapRemoteRequests(this IEndpointRouteBuilder endpoints, string pattern)
		{
			return endpoints.MapPost(pattern + "/{requestName}", HandleRequestAsync);
		}

		/// <summary>
		/// Resolves the request type by name, reads and binds the body, then calls the typed
		/// handler through reflection.
		/// </summary>
		private static async Task<IResult> HandleRequestAsync(string requestName, HttpContext context)
		{
			var requestTypeCache = context.RequestServices.GetRequiredService<RequestTypeCache>();
			// Null for an unknown name, which is answered with 404 before the body is read.
			var requestType = requestTypeCache.GetType(requestName);
			if (requestType is null)
				return Results.NotFound();

			string body;
			using (var reader = new StreamReader(context.Request.Body))
				body = await reader.ReadToEndAsync(context.RequestAborted).ConfigureAwait(false);
			var settings = context.RequestServices.GetRequiredService<IOptions<MvcNewtonsoftJsonOptions>>().Value.SerializerSettings;
			// An empty body or a JSON null deserializes to null, so a default-constructed request
			// is used instead. This needs a parameterless constructor.
			var request = JsonConvert.DeserializeObject(body, requestType, settings) ?? Activator.CreateInstance(requestType)!;
			// The handler type must yield exactly two generic arguments, request then response, to
			// close HandleAsync.
			var handle = typeof(RemoteRequestsEndpointRouteBuilderExtensions).GetMethod(nameof(HandleAsync), BindingFlags.NonPublic | BindingFlags.Static)!
				.MakeGenericMethod(requestTypeCache.GetHandlerType(requestType).GetGenericArguments());
			var response = await ((Task<object?>)handle.Invoke(null, [context.RequestServices, request, context.RequestAborted])!).ConfigureAwait(false);
			// Uses the same settings as the request, so both directions share one naming and
			// format.
			return Results.Content(JsonConvert.SerializeObject(response, settings), "application/json");
		}

		private static async Task<object?> HandleAsync<TRequest, TResponse>(IServiceProvider services, object request, CancellationToken cancellationToken)
		{
			// Boxes the typed response so the reflective caller awaits a single Task<object?>
			// shape.
			return await services.GetRequiredService<IRequestHandler<TRequest, TResponse>>().HandleAsync((TRequest)request, cancellationToken).ConfigureAwait(false);
		}
	}
}
