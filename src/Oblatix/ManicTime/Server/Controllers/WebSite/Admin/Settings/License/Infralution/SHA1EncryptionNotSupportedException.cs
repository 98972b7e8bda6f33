/*
 * An exception type with no members of its own; its constructors forward an optional message and
 * inner cause to Exception.
 */
using System;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
	public class SHA1EncryptionNotSupportedException : Exception
	{
		public SHA1EncryptionNotSupportedException()
		{
		}

		public SHA1EncryptionNotSupportedException(string message) : base(message)
		{
		}

		public SHA1EncryptionNotSupportedException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
