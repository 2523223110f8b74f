/*
 * Five login states, from None through Initializing and LoggingIn to LoggedIn or LoginFailed.
 */
namespace ElriNex
{
	public enum LoginStatus
	{
		None,
		Initializing,
		LoggingIn,
		LoggedIn,
		LoginFailed
	}
}
