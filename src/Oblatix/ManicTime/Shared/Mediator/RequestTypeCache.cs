using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Shared.Mediator
{
	/// <summary>
	/// The request types (carrying <see cref="UiRequestAttribute"/>) by name and the request handlers of the given assemblies.
	/// </summary>
	public class RequestTypeCache
	{
		private readonly Dictionary<string, Type> _requestTypes;

		public RequestTypeCache(IEnumerable<Assembly> assemblies)
		{
			var types = assemblies.Distinct().SelectMany(a => a.GetTypes()).ToList();
			_requestTypes = types.Where(t => t.IsDefined(typeof(UiRequestAttribute), false)).ToDictionary(t => t.Name);
			Handlers = (from type in types
				where type is { IsClass: true, IsAbstract: false }
				from service in type.GetInterfaces()
				where service.IsGenericType && service.GetGenericTypeDefinition() == typeof(IRequestHandler<,>)
				select (service, type)).ToList();
		}

		/// <summary>
		/// Each handler type with the <see cref="IRequestHandler{TRequest,TResponse}"/> it implements.
		/// </summary>
		public IReadOnlyList<(Type Service, Type Implementation)> Handlers { get; }

		public Type? GetType(string name) => _requestTypes.GetValueOrDefault(name);

		/// <summary>
		/// The <see cref="IRequestHandler{TRequest,TResponse}"/> that answers <paramref name="requestType"/>.
		/// </summary>
		public Type GetHandlerType(Type requestType) =>
			Handlers.First(h => h.Service.GetGenericArguments()[0] == requestType).Service;
	}
}
