namespace ElriNex
{
	//	Contains Google Play Games Id and Session from the server.
	//
	public class GPGCredential : Credential
	{
		/// <summary>
		/// Id is the Google Play Games id. With a null session no key field is sent on add.
		/// </summary>
		public
		GPGCredential(string gpgId, string sessionId=null)
		{
			this.Method				= AuthMethod.GooglePlayGames;
			this.Id					= gpgId;
			this.Key				= sessionId;
		}
	}
}
