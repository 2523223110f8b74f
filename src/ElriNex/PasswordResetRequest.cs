/*
 * Asks the server to start a password reset for an email address through the "spassreset" action.
 * The constructor calls MakeRequest. MakeRequest rejects an invalid address with ClientError
 * before any network call. Otherwise it posts the email, the OS info and a checksum, and runs
 * HandleRequest as a coroutine on the WebAccounts instance. No data from the response is used: any
 * successfully parsed response yields Ok.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using MiniJSON;

using ElriNex;




namespace ElriNex
{
	public class PasswordResetRequest : AccountRequest
	{
		
		public
		PasswordResetRequest(
			string							email,
			WebAccounts.AccountRequestCallback		callback,
			System.Object						localObjref)
		{
			this.Email				= email;

			this.Callback			= callback;
			this.LocalObjref		= localObjref;
			


			//	Do make request:
			this.MakeRequest();		
		}
		
		
		
		public
		string						Email
		{
			get; private set;
		}
		
		
		
		public override void
		Retry()
		{
			this.RetryCount++;
			this.MakeRequest();
		}
		
		private void
		MakeRequest()
		{
			this.ResetRequest();
			
			
			
			//	Sanity checks:
			if(!Strings.IsValidEmail(this.Email))
			{
				// Reached only when Strings.IsValidEmail rejects the address, so nothing is sent
				// to the server.
				Debug.LogError("PasswordResetRequest::MakeRequest - provided email " + this.Email + " is not valid e-mail address.");
				
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}


			
			//	Prepare form data:
			WebAccounts			wa			= WebAccounts.Instance;
			string				sUrl		= wa.ServerEndPoint + "?gid=" + wa.appId + "&ver=" + wa.appVersion + "&" + "action=" + "spassreset";
			WWWForm				wwwForm		= new WWWForm();
			
			wwwForm.AddField("id", Email);
			
			if(!string.IsNullOrEmpty(wa.osInfo))
			{
				wwwForm.AddField("os", wa.osInfo);
			}
			
			// The checksum is sha1 over "appKey:email".
			string	sCheckSum				= Crypt.sha1(wa.appKey + ":" + Email);
			wwwForm.AddField("cs", sCheckSum);
			
			
			
			//	Start request:
			this.WWWRequest = new WWW(sUrl, wwwForm);
			WebAccounts.Instance.StartCoroutine(HandleRequest());
		}
		
		
		
		private IEnumerator
		HandleRequest()
		{			
			if(this.WWWRequest == null)
			{
				Debug.LogError("PasswordResetRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				yield break;
			}
		
			yield return this.WWWRequest;


			
			Dictionary<string, System.Object>	responseObject;
			
			// On a parse failure, Result and ServerError stay as ParseResponseObject set them.
			if(!ParseResponseObject(out responseObject))
			{
				this.InvokeCallback();
				yield break;
			}
			

			this.Result = RequestResult.Ok;
			this.InvokeCallback();
			
			yield break;
		}
	}
}
