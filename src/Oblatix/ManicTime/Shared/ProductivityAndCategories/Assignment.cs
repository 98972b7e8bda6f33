namespace Oblatix.ManicTime.Shared.ProductivityAndCategories
{
	/// <summary>
	/// An assignment of a user, kept per tenant.
	/// </summary>
	public record Assignment(int Id, int UserId);
}
