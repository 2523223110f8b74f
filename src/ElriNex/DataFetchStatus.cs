/*
 * Four fetch states, from None through Fetching to Fetched or Failed.
 */
namespace ElriNex
{
	public enum DataFetchStatus
	{
		None,
		Fetching,
		Fetched,
		Failed
	}
}
