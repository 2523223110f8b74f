namespace ElriNex
{
	//	Contains Game Center Session and Access Token from the server.
	//
	public class GCCredential : Credential
	{
		/// <summary>
		/// Id is the Game Center id. With a null session no key field is sent on add.
		/// </summary>
		public
		GCCredential(string gameCenterId, string sessionId=null)
		{
			this.Method				= AuthMethod.GameCenter;
			this.Id					= gameCenterId;
			this.Key				= sessionId;
		}
	}
}
