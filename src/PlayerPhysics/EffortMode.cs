/*
 * Player effort modes: Gliding, Flying and Uphill.
 */
namespace PlayerPhysics
{
	public enum EffortMode
	{
		Gliding,
		Flying,
		Uphill
	}
}
