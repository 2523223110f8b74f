namespace ElriNex
{
	//	Contains Facebook Session and Access Token from the server.
	//
	public class FBCredential : Credential
	{
		/// <summary>
		/// Id is the Facebook id. With a null token no key field is sent on add.
		/// </summary>
		public
		FBCredential(string facebookId, string accessToken=null)
		{
			this.Method				= AuthMethod.Facebook;
			this.Id					= facebookId;
			this.Key				= accessToken;
		}
	}
}
