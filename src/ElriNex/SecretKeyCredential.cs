/*
 * A credential made of a unique id and a secret key. Randomized builds a new pair on every read: a
 * fresh GUID string as the id and Strings.GeneratePassword(20) as the key.
 */
using System;

using UnityEngine;
using ElriNex;



namespace ElriNex
{
	//	Contains a unique id and its secret key.
	//
	public class SecretKeyCredential : Credential
	{	
		public
		SecretKeyCredential(string uniqueId, string secretKey)
		{
			this.Method				= AuthMethod.SecretKey;
			this.Id					= uniqueId;
			this.Key				= secretKey;
		}
		
		
		public static SecretKeyCredential
		Randomized
		{
			get
			{
				string	uniqueId	= System.Guid.NewGuid().ToString();
				string	secretKey	= Strings.GeneratePassword(20);
				
				return new SecretKeyCredential(uniqueId, secretKey);
			}
		}
	}
}
