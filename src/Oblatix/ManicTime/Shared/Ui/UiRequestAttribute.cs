using System;

namespace Oblatix.ManicTime.Shared.Ui
{
	/// <summary>
	/// Marks a request type answered at ui-api/requests/{type name}; only the type that declares it counts.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class UiRequestAttribute : Attribute
	{
		public UiRequestAccess Access { get; set; }
	}
}
