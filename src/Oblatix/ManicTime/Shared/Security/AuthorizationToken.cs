using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.ManicTime.Shared.Security
{
	/// <summary>
	/// The operations the current user may perform.
	/// </summary>
	public class AuthorizationToken
	{
		public static readonly AuthorizationToken NotSet = new AuthorizationToken(Array.Empty<Operation>());

		public AuthorizationToken(IEnumerable<Operation> operations)
		{
			Operations = operations.ToHashSet();
		}

		public IReadOnlySet<Operation> Operations { get; }

		public bool IsAuthorized(Operation operation) => Operations.Contains(operation);

		/// <summary>
		/// Throws UnauthorizedAccessException, answered with 403, when the operation is missing.
		/// </summary>
		public void AssertAuthorized(Operation operation)
		{
			if (!IsAuthorized(operation))
			{
				throw new UnauthorizedAccessException($"Operation {operation} is not authorized.");
			}
		}
	}
}
