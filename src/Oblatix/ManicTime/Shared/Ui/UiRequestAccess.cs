/*
 * Access levels a UiRequestAttribute can declare; only Authenticated triggers the sign-in check.
 */
namespace Oblatix.ManicTime.Shared.Ui
{
	public enum UiRequestAccess
	{
		Unspecified,
		Authenticated
	}
}
