/*
 * A credential made of an email and password. RequireVerification makes CredentialsManageRequest
 * send a req_verification flag when the credential is added.
 */
using UnityEngine;
using ElriNex;



namespace ElriNex
{
	//	Contains Email and Password from the server.
	//
	public class EmailCredential : Credential
	{	
		public
		EmailCredential(string email, string password, bool requireVerification=false)
		{
			this.Method				= AuthMethod.EmailAndPassword;
			this.Id					= email;
			this.Key				= password;
			this.RequireVerification= requireVerification;
		}
		
		public bool	RequireVerification
		{
			get; protected set;
		}
	}
}
