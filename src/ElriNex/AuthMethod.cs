namespace ElriNex
{
	//	How a credential authenticates; the number is sent to the server as authm.
	//
	public enum AuthMethod
	{
		/// <summary>
		/// Numbers follow declaration order from 0. Reordering or inserting members changes what is
		/// sent and how stored values are read back.
		/// </summary>
		EmailAndPassword,
		Facebook,
		GameCenter,
		GooglePlayGames,
		SecretKey
	}
}
