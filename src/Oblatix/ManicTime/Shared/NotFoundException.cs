/*
 * Exception type that carries only a message and adds nothing else.
 */
using System;

namespace Oblatix.ManicTime.Shared
{
	/// <summary>
	/// Answered with 404.
	/// </summary>
	public class NotFoundException : Exception
	{
		public NotFoundException(string message) : base(message)
		{
		}
	}
}
