// Stand-in for the Facebook SDK (Facebook.Unity, sign-in): initialises, every sign-in is cancelled, no one is ever logged in.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get { return null; } }
		public string UserId { get; private set; }
	}

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public IDictionary<string, object> ResultDictionary { get { return null; } }
		public string RawResult { get { return null; } }
		public AccessToken AccessToken { get { return null; } }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp() { }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Debug.Log("FB::LogInWithReadPermissions - no Facebook here, login cancelled");
			if (callback != null) callback(new Result { Cancelled = true });
		}

		public static void LogOut() { }

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			// Sends no Graph query: every call gets an error result at once, where Facebook's SDK
			// would send the request.
			if (callback != null) callback(new Result { Error = "Not logged in" });
		}

		public static void AppRequest(string message)
		{
			// Only logs, where the SDK would open a request dialog.
			Debug.Log("FB::AppRequest - not logged in, no request sent");
		}
	}
}
