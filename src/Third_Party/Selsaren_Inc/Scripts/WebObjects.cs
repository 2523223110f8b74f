using System;
using UnityEngine;
using System.Collections.Generic;

namespace ElriNex
{
	// Web API for storing and synchronizing generic data. 
	// Optimized for secure storage of data about users.
	// 
	// Attention: WebObjects object id's consists of :pid:lid
	// pid - id of player that made the object.
	// lid - local id of the object.
	public class WebObjects : Singleton<WebObjects>
	{
		// Callback for web requests.
		public delegate void WebObjectRequestCallback(WebObjectRequest request);

		public string appVersion;
		// Nice environment info. Generally browser UserAgent is a good choice.
		public string osInfo;
		public string serverEndPoint = "https://services.example/objects.php";
		public string devServerEndPoint = "https://dev.services.example/objects.php";
		public string appKey = String.Empty;
		public string appId = String.Empty;
		
		/// <summary>
		/// Request URLs are built from this value, with gid, ver and action appended as query
		/// parameters.
		/// </summary>
		public string ServerEndPoint
		{
			get {
				return serverEndPoint;
			}
		}

		/// <summary>
		/// Checking at startup logs a bad configuration early; each request method checks again
		/// before sending.
		/// </summary>
		private void Start()
		{
			CheckConfiguration();
		}

		// Returns false if configuration is bad. Reports bad parameters as errors.
		private bool CheckConfiguration()
		{
			bool result = true;
			
			if (String.IsNullOrEmpty(appKey))
			{
				Debug.LogError("WebObjects::CheckConfiguration - App Key not set! WebObjects API won't work.");
				result = false;
			}
			if (String.IsNullOrEmpty(appId))
			{
				Debug.LogError("WebObjects::CheckConfiguration - App Id not set! WebObjects API won't work.");
				result = false;
			}
			if (String.IsNullOrEmpty(appVersion))
			{
				Debug.LogError("WebObjects::CheckConfiguration - App Version not set! WebObjects API won't work.");
				result = false;
			}
			if (String.IsNullOrEmpty(ServerEndPoint))
			{
				Debug.LogError("WebObjects::CheckConfiguration - ServerEndpoint not set! WebObjects API won't work.");
				result = false;
			}
			return result;
		}

		public WebObjectCreateRequest CreateObject(WebObject localObject,
			Session session,
			WebObjectRequestCallback callback = null,
			object localObjref = null)
		{
			// On a bad configuration no request is made and null is returned, so the callback
			// never fires and callers must check for null.
			if (!CheckConfiguration())
				return null;
			return new WebObjectCreateRequest(localObject, session, callback, localObjref);
		}

		public WebObjectUpdateRequest UpdateObject(WebObject localObject,
			Session session,
			WebObjectRequestCallback callback = null,
			object localObjref = null)
		{
			if (!CheckConfiguration())
				return null;
			return new WebObjectUpdateRequest(localObject, session, callback, localObjref);
		}

		public WebObjectFetchRequest FetchObjects(
			List<WebObjectFilter> searchFilters, 
			Session session,
			WebObjectRequestCallback callback = null,
			object localObjref = null)
		{
			if (!CheckConfiguration())
				return null;
			return new WebObjectFetchRequest(searchFilters, session, callback, localObjref);
		}

		// Helper method to fetch using only 1 filter.
		public WebObjectFetchRequest FetchObjects(
			WebObjectFilter searchFilter,
			Session session,
			WebObjectRequestCallback callback = null,
			object localObjref = null)
		{
			// A null filter still makes a one-element list here.
			List<WebObjectFilter> filterList = new List<WebObjectFilter>() { searchFilter };
			return FetchObjects(filterList, session, callback, localObjref);
		}

	}
}
