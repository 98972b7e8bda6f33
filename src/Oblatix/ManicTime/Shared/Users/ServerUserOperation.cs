/*
 * The operations the allowed-operations builders can grant on a server user.
 */
namespace Oblatix.ManicTime.Shared.Users
{
	public enum ServerUserOperation
	{
		Edit,
		Delete,
		ChangeEmail,
		ResetPassword
	}
}
