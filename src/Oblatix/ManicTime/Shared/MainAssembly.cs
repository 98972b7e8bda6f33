using System.Reflection;

namespace Oblatix.ManicTime.Shared
{
	public static class MainAssembly
	{
		/// <summary>
		/// Falls back to this library's assembly when GetEntryAssembly returns null, as when hosted
		/// from unmanaged code.
		/// </summary>
		public static Assembly Current => Assembly.GetEntryAssembly() ?? typeof(MainAssembly).Assembly;
	}
}
