/*
 * Exception type that carries only a message and adds no other state.
 */
using System;

namespace Oblatix.ManicTime.Shared
{
	/// <summary>
	/// Answered with 400.
	/// </summary>
	public class OperationValidationException : Exception
	{
		public OperationValidationException(string message) : base(message)
		{
		}
	}
}
