using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using System;
using System.Globalization;
using System.Security.Cryptography;

namespace ElriNex
{
	// Web Scores API for publishing game scores to the web and fetching scores from the web.
	public class WebScores : Singleton<WebScores>
	{
		// See run-once.sql for required database structure.
		//
		// Dev version of API database is a replica of real data.
		public string serverEndPoint = "http://scores.example/scores2.php";
		public string devServerEndPoint = "http://dev.scores.example/scores2.php";
		public string ServerEndPoint { get { return serverEndPoint; } }


		// Required to supply these items in Unity editor.
		//
		// Refer to documentation for generic project initialization issues.

		// Application's unique key.
		// You must enable web scores for your game on the scores server to acquire this.
		//
		// This key is used to calculate SHA checksum for the actual score data but never sent over
		//  the network and therefore not visible in the network stream.
		public string appKey = string.Empty;

		// The application's unique id.
		// You must enable web scores for your game on the scores server to acquire this.
		public string appId = string.Empty;

		// Application's version.
		// Version number is not used by the API other than storing this to database for reference.
		public string appVersion;


		// Optional settings, change these only if you need to.
		//
		// Refer to documentation for generic project initialization issues.

		// Device & OS info to be connected to score, e.g. "Samsung Galaxy S3, OS X 1.0"/"iPhone 5; iOS 6.1".
		//  The value is stored directly to database without further processing.
		public string osInfo;


		// To speed up scores fetching you can turn off perform time information that is returned.
		//
		// Scores are sorted by perform time after each fetch so the first score is the most recent one, an etc.
		public bool fetchPerformTimes = true;


		// The serializer format used to save app data.
		public enum Serializer
		{
			MiniJSON,
		}

		public Serializer dataSerializer;

		// Required to set either in Unity editor or at runtime by script.
		private void Start()
		{
			// Start only logs. The same checks run again in CheckBasics on every call, since the
			// values may be assigned by script after Start.
			if (string.IsNullOrEmpty(this.appKey)) { Debug.LogError("WebScores::Start - App Key not set! Web Scores API won't work."); }
			if (string.IsNullOrEmpty(this.appId)) { Debug.LogError("WebScores::Start - App Id not set! Web Scores API won't work."); }
		}


		// Add single score to server.
		public delegate void WriteCallback(ScoresWriteRequest request);
		public ScoresWriteRequest AddScore(
			string sessionId,
			WebScore score,
			WriteCallback callback)
		{
			WebScoreSendPackage package = new WebScoreSendPackage();
			package.sessionId = sessionId;
			package.scores = new List<WebScore>{ score };
			// The score must be non-null, because the package check reads its playerId.
			if (!this.CheckBasics() || !this.CheckScoreSendPackage(package)) { return null; }
			ScoresWriteRequest request = new ScoresWriteRequest(package, ScoresWriteRequest.WriteMode.Add, callback);
			return request;
		}


		// Add list of scores to server.
		public ScoresWriteRequest AddScores(
			string sessionId,
			List<WebScore> scores,
			WriteCallback callback)
		{
			// On rejection, null is returned and the callback is never invoked.
			if (scores == null || scores.Count == 0) { Debug.LogError("WebScores::AddScores - parameter scores was null or empty. Ignoring request."); return null; }
			WebScoreSendPackage package = new WebScoreSendPackage();
			package.sessionId = sessionId;
			package.scores = scores;
			if (!this.CheckBasics() || !this.CheckScoreSendPackage(package)) { return null; }
			ScoresWriteRequest request = new ScoresWriteRequest(package, ScoresWriteRequest.WriteMode.Add, callback);
			return request;
		}


		// Overwrite all current data with a single score.
		public ScoresWriteRequest OverwriteScore(
			string sessionId,
			WebScore score,
			WriteCallback callback)
		{
			WebScoreSendPackage package = new WebScoreSendPackage();
			package.sessionId = sessionId;
			package.scores = new List<WebScore>{ score };
			if (!this.CheckBasics() || !this.CheckScoreSendPackage(package)) { return null; }
			ScoresWriteRequest request = new ScoresWriteRequest(package, ScoresWriteRequest.WriteMode.Overwrite, callback);
			return request;
		}


		// Overwrite all current data.
		public ScoresWriteRequest OverwriteScores(
			string sessionId,
			List<WebScore> scores,
			WriteCallback callback)
		{
			if (scores == null || scores.Count == 0) { Debug.LogError("WebScores::OverwriteScores - parameter scores was null or empty. Ignoring request."); return null; }
			WebScoreSendPackage package = new WebScoreSendPackage();
			package.sessionId = sessionId;
			package.scores = scores;
			if (!this.CheckBasics() || !this.CheckScoreSendPackage(package)) { return null; }
			ScoresWriteRequest request = new ScoresWriteRequest(package, ScoresWriteRequest.WriteMode.Overwrite, callback);
			return request;
		}


		// Get scores from server.
		public delegate void FetchCallback(ScoresFetchRequest request);
		public ScoresFetchRequest GetScores(
			List<WebScoresFilter> filters,
			FetchCallback callback)
		{
			// Filters are not validated here. MakeRequest iterates them, so null throws, while an
			// empty list is posted as "[]".
			if (!this.CheckBasics()) { return null; }
			ScoresFetchRequest request = new ScoresFetchRequest(filters, callback);
			return request;
		}


		// Conveniency method that checks for required non-null fields.
		private bool CheckBasics()
		{
			if (string.IsNullOrEmpty(this.appKey))
			{
				Debug.LogError("WebScores::CheckBasics - App Key not set! It is required for SHA checksum calculations. Scores API won't work.");
				return false;
			}
			if (string.IsNullOrEmpty(this.appId))
			{
				Debug.LogError("WebScores::CheckBasics - App Id not set! Scores won't work."); 
				return false;
			}
			if (string.IsNullOrEmpty(appVersion))
			{
				Debug.LogError("WebScores::CheckBasics - App Version not set! Scores won't work."); 
				return false;
			}
			return true;
		}

		// Conveniency method that checks that song send package has global values non null and player ids identical in scores.
		private bool CheckScoreSendPackage(WebScoreSendPackage package)
		{
			if (string.IsNullOrEmpty(package.sessionId))
			{
				Debug.LogError("WebScores::CheckScoreSendPackage - session id in score package " + package+ " is null!");
				return false;
			}
			if (package.scores == null)
			{
				Debug.LogError("WebScores::CheckScoreSendPackage - package " + package + " has null scores.");
				return false;
			}
			// Every score must share one non-empty player id, because a package carries a single
			// session id. The comparison is ordinal and case-sensitive.
			string playerId = null;
			foreach (WebScore score in package.scores)
			{
				if (string.IsNullOrEmpty(score.playerId))
				{
					Debug.LogError("WebScores::CheckScoreSendPackage - " + score + " has null or empty playerId in " + package);
					return false;
				}
				if (playerId == null) { playerId = score.playerId; }
				else if (playerId != score.playerId)
				{
					Debug.LogError("WebScores::CheckScoreSendPackage - scores for multiple players in package " + package + "! You must split scores to packages per player. You'll also need to include a valid session for every player's package.");
					return false;
				}
			}
			return true;
		}
	}

	
	// Base class for web scores requests containing base functionality.
	public abstract class WebScoresRequest : WebApiRequest
	{
		protected WebScoresRequest() { }
	}


	// Adding/overwriting a score on server.
	public class ScoresWriteRequest : WebScoresRequest
	{
		public enum WriteMode
		{
			Add,
			Overwrite,
		}
		public int WrittenScores { get; private set; }
		public int IgnoredScores { get; private set; }


		// The packages this request is operating on.
		private List<WebScoreSendPackage> scorePackages;
		// How to treat the package data.
		private WriteMode writeMode;
		// Callback to issue when request has ended.
		private WebScores.WriteCallback callback;


		public ScoresWriteRequest(
			WebScoreSendPackage package,
			WriteMode writeMode,
			WebScores.WriteCallback callback)
		{
			this.callback = callback;
			this.scorePackages = new List<WebScoreSendPackage>{ package };
			this.writeMode = writeMode;
			// The constructor starts the network request right away, so the returned request is
			// already in flight. The callback is invoked without a null check and runs once on
			// every exit path, so it must not be null.
			this.MakeRequest();
		}


		public override void Retry()
		{
			this.MakeRequest();
		}


		private void MakeRequest()
		{
			WebScores webScores = WebScores.Instance;
			// appId and appVersion are appended without escaping, so they must not contain
			// characters such as '&', '?' or spaces.
			string url = webScores.ServerEndPoint
				+"?gid="+webScores.appId
				+"&ver="+webScores.appVersion
				+"&action="+(this.writeMode == WriteMode.Add ? "add" : "overwrite");
			List<object> packageNodes = new List<object>();
			// Map player id to package node.
			Dictionary<string, Dictionary<string, object>> packageNodeByPlayer = new Dictionary<string, Dictionary<string, object>>();
			// Map player id + score node to score type node.
			Dictionary<string, Dictionary<string, object>> scoreTypeNodeByPlayerScore = new Dictionary<string, Dictionary<string, object>>();
			foreach (WebScoreSendPackage package in this.scorePackages)
			{
				string sessionId = package.sessionId;
				foreach (WebScore score in package.scores)
				{
					string playerId = score.playerId;
					// Package per player.
					Dictionary<string, object> packageNode = null;
					// The first score seen for a player decides that player's "sid" and "pname".
					// Later scores with another session or name are still grouped under this node.
					if (packageNodeByPlayer.ContainsKey(playerId)) { packageNode = packageNodeByPlayer[playerId]; }
					else
					{
						packageNode = new Dictionary<string, object>();
						packageNode["pid"] = playerId;
						packageNode["sid"] = sessionId;
						packageNode["pname"] = score.playerName;
						packageNodes.Add(packageNode);
						packageNodeByPlayer[playerId] = packageNode;
					}
					// Score type per player.
					Dictionary<string, object> scoreTypeNodeByScore = null;
					if (scoreTypeNodeByPlayerScore.ContainsKey(playerId)) { scoreTypeNodeByScore = scoreTypeNodeByPlayerScore[playerId]; }
					else
					{
						scoreTypeNodeByScore = new Dictionary<string, object>();
						scoreTypeNodeByPlayerScore[playerId] = scoreTypeNodeByScore;
					}
					Dictionary<string, object> scoreTypeNode = null;
					// Scores are grouped per player and score type. For example, three scores of
					// type "a" and one of type "b" for one player give one package node holding
					// two score-type nodes.
					if (scoreTypeNodeByScore.ContainsKey(score.scoreType)) { scoreTypeNode = (Dictionary<string, object>) scoreTypeNodeByScore[score.scoreType]; }
					else
					{
						scoreTypeNode = new Dictionary<string, object>();
						scoreTypeNode["sct"] = score.scoreType;
						scoreTypeNodeByScore[score.scoreType] = scoreTypeNode;
						if (!packageNode.ContainsKey("scores")) { packageNode["scores"] = new List<object>(); }
						((List<object>) packageNode["scores"]).Add(scoreTypeNode);
					}
					// Add score.
					Dictionary<string, string> scoreNode = new Dictionary<string, string>();
					// Invariant culture keeps '.' as the decimal separator, so 1234.5 is sent as
					// "1234.5" on every device locale.
					scoreNode["s"] = score.score.ToString(CultureInfo.InvariantCulture);
					// Empty app or verify data is left out entirely rather than sent as an empty
					// object.
					if (score.appData != null && score.appData.Count > 0) { scoreNode["d"] = Json.Serialize(score.appData); }
					if (score.verifyData != null && score.verifyData.Count > 0) { scoreNode["vd"] = Json.Serialize(score.verifyData); }
					// Perform time is converted to UTC before formatting, so the server receives
					// UTC. The fetch side parses "pt" with AssumeUniversal to match.
					if (score.performTime != null) { scoreNode["pt"] = score.performTime.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
					if (!scoreTypeNode.ContainsKey("scores")) { scoreTypeNode["scores"] = new List<object>(); }
					((List<object>) scoreTypeNode["scores"]).Add(scoreNode);
				}
			}
			// Prepare form and calculate SHA checksum.
			String packages = Json.Serialize(packageNodes);

			WWWForm form = new WWWForm();
			form.AddField("scores", packages);
			// The os field is optional and is added apart from the checksum, which covers only the
			// scores JSON.
			if (!string.IsNullOrEmpty(webScores.osInfo)) { form.AddField("os", webScores.osInfo); }
			// The checksum is SHA-1 over the app key, a colon and the exact JSON string sent in
			// the "scores" field, so the form must carry that same string unchanged.
			// Re-serializing or editing it after hashing would give a different hash. The key
			// itself is never added to the form or the URL.
			string sha = Crypt.sha1(webScores.appKey + ":" + packages);
			form.AddField("scs", sha);
			// Make server request.
			this.WWWRequest = new WWW(url, form);
			webScores.StartCoroutine(this.HandleRequest());
		}
		

		private IEnumerator HandleRequest()
		{
			// StartCoroutine runs this body up to the first yield at once, so WWWRequest has
			// already been set by MakeRequest when this check runs.
			if (this.WWWRequest == null)
			{
				Debug.LogError("ScoresWriteRequest::ParseResponseObject - www request is null! This is unexpected, reporting internal failure.");
				this.Result = RequestResult.ClientError;
				this.callback(this);
				yield break;
			}
			yield return this.WWWRequest;
			// Handle errors.
			if (!string.IsNullOrEmpty(this.WWWRequest.error))
			{
				this.Result = RequestResult.RequestError;
				this.callback(this);
				yield break;
			}
			// Make things happen!
			string response = this.WWWRequest.text;
			Dictionary<string, object> responseObject = Json.Deserialize(response) as Dictionary<string, object>;
			if (responseObject == null)
			{
				Debug.LogError("ScoresWriteRequest::ParseResponseObject - MiniJSON could not parse response '" + response + "'");
				this.Result = RequestResult.InvalidResponse;
				this.callback(this);
				yield break;
			}
			if (responseObject.ContainsKey("Error"))
			{
				// MiniJSON yields whole numbers as boxed long, so the value must be unboxed to
				// long before narrowing. A direct (int) cast on the boxed value throws
				// InvalidCastException.
				this.ServerError = (ServerErrorCode) (long) responseObject["Error"];
				this.Result = RequestResult.ServerError;
				this.callback(this);
				yield break;
			}
			// Parse results.
			this.WrittenScores = (int) (long) responseObject["hs"];
			this.IgnoredScores = (int) (long) responseObject["is"];
			if (this.IgnoredScores > 0) { Debug.LogWarning("ScoresWriteRequest::ParseResponseObject - " + this.IgnoredScores + " scores ignored, " + this.WrittenScores + " scores written."); }
			// Acquire sync time.
			foreach (WebScoreSendPackage package in this.scorePackages)
			{
				foreach (WebScore writtenScore in package.scores)
				{
					// This stamps the caller's own WebScore objects, which are shared by
					// reference. Every score in the package gets the local client time, including
					// any the server counted as ignored.
					writtenScore.serverSyncTime = System.DateTime.Now;
				}
			}
			this.Result = RequestResult.Ok;
			this.callback(this);
			yield break;
		}
	}

	// Fetching scores from server.
	//
	// Refer to documentation to learn more about score filters.
	public class ScoresFetchRequest : WebScoresRequest
	{
		// The scores we got from the server.
		// You don't need to check if the scores are enabled/non-censored.
		//  The server returns only scores that are enabled and not censored.
		public List<WebScore> Scores { get; private set; }
		// The filters used to query server for scores.
		public List<WebScoresFilter> Filters { get; private set; }


		// Response from server parsed by MiniJSON.
		private Dictionary<string, object> responseObject;
		// Callback to call when we are done.
		private WebScores.FetchCallback callback;


		public ScoresFetchRequest(
			List<WebScoresFilter> fetchFilters,
			WebScores.FetchCallback callback)
		{
			this.Filters = fetchFilters;
			this.callback = callback;
			this.MakeRequest();
		}


		public override void Retry()
		{
			this.MakeRequest();
		}


		private void MakeRequest()
		{
			WebScores webScores = WebScores.Instance;
			string url = webScores.ServerEndPoint
				+ "?gid=" + webScores.appId
				+ "&ver=" + webScores.appVersion
				+ "&action=fetch"
				+ "&fetchptimes=" + (webScores.fetchPerformTimes ? 1 : 0);
			List<object> filterNodes = new List<object>();
			// Create filter nodes as hashmaps.
			foreach (WebScoresFilter filter in this.Filters)
			{
				Dictionary<string, string> filterNode = new Dictionary<string, string>();
				if (filter.scoreTypes != null && filter.scoreTypes.Count > 0) { filterNode["scts"] = string.Join(",", filter.scoreTypes.ToArray()); }
				if (filter.playerIds != null && filter.playerIds.Count > 0) { filterNode["pids"] = string.Join(",", filter.playerIds.ToArray()); }
				if (filter.excludedPlayerIds != null && filter.excludedPlayerIds.Count > 0) { filterNode["epids"] = string.Join(",", filter.excludedPlayerIds.ToArray()); }
				if (filter.topScores) { filterNode["top"] = "true"; }
				if (filter.scoreTypesLike != null && filter.scoreTypesLike.Count > 0) { filterNode["sct_likes"] = string.Join(",", filter.scoreTypesLike.ToArray()); }
				// The enum values are sent as their integer codes, so enum member order must stay
				// in step with the server. Ordering is sent only together with order_by.
				if (filter.orderby != WebScoresFilter.OrderbyField.None) { filterNode["order_by"] = "" + ((int)filter.orderby); filterNode["ordering"] = "" + ((int)filter.ordering); }
				// A limit of 0 means no limit field is sent.
				if(filter.limit != 0) { filterNode["limit"] = "" + filter.limit; }
				if (filter.maxPTime != null) { filterNode["maxpt"] = filter.maxPTime.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
				if (filter.minPTime != null) { filterNode["minpt"] = filter.minPTime.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
				if (filter.maxScore != null) { filterNode["maxs"] = filter.maxScore.Value.ToString(CultureInfo.InvariantCulture); }
				if (filter.minScore != null) { filterNode["mins"] = filter.minScore.Value.ToString(CultureInfo.InvariantCulture); }
				filterNodes.Add(filterNode);
			}
			// Prepare form and calculate SHA checksum.
			String filters = Json.Serialize(filterNodes);

			WWWForm form = new WWWForm();
			form.AddField("filters", filters);
			// Same scheme as the write request. The hash covers the app key, a colon and the exact
			// "filters" JSON that is posted, so both must come from the one string.
			string sha = Crypt.sha1(webScores.appKey + ":" + filters);
			form.AddField("fcs", sha);
			// Make server request.
			this.WWWRequest = new WWW(url, form);
			webScores.StartCoroutine(this.HandleRequest());
		}


		private IEnumerator HandleRequest()
		{
			if (this.WWWRequest == null)
			{
				Debug.LogError("ScoresFetchRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				this.Result = RequestResult.ClientError;
				this.callback(this);
				yield break;
			}
			yield return this.WWWRequest;
			// Handle errors.
			if (!string.IsNullOrEmpty(this.WWWRequest.error))
			{
				this.Result = RequestResult.RequestError;
				this.callback(this);
				yield break;
			}
			// Make things happen!
			string response = this.WWWRequest.text;
			Dictionary<string, object> responseObject = Json.Deserialize(response) as Dictionary<string, object>;
			if (responseObject == null)
			{
				Debug.LogError("ScoresFetchRequest::HandleRequest - MiniJSON could not parse response '" + response + "'");
				this.Result = RequestResult.InvalidResponse;
				this.callback(this);
				yield break;
			}
			if (responseObject.ContainsKey("Error"))
			{
				this.ServerError = (ServerErrorCode) (long) responseObject["Error"];
				this.Result = RequestResult.ServerError;
				this.callback(this);
				yield break;
			}
			// A null "scores" value ends the request as Ok with Scores set to null, so callers
			// must check for null. An empty object instead gives an empty list.
			if (responseObject.ContainsKey("scores") && responseObject["scores"] == null)
			{
				this.Scores = null;
				this.Result = RequestResult.Ok;
				this.callback(this);
				yield break;
			}
			Dictionary<string, object> responseScoresDict = (Dictionary<string, object>) responseObject["scores"];
			if (responseScoresDict == null)
			{
				Debug.LogError("ScoresFetchRequest::HandleRequest - could not parse scores from response '" + response + "'");
				this.Result = RequestResult.InvalidResponse;
				this.callback(this);
				yield break;
			}
			// If any later score fails to parse, Scores keeps the entries added so far while
			// Result is InvalidResponse.
			this.Scores = new List<WebScore>();
			// Loop each score type e.g. for 'fi-time-trial'.
			foreach (string scoreType in responseScoresDict.Keys)
			{
				List<object> responseScoresObject = (List<object>) responseScoresDict[scoreType];
				// The index restarts for each score type, so logged indexes are relative to that
				// type's list.
				int objectIndex = 0;
				foreach (object scoresInfo in responseScoresObject)
				{
					// A single score.
					Dictionary<string, object> infoDict = (Dictionary<string, object>) scoresInfo;
					object playerId = null;
					object playerName = null;
					object scoreStr = null;
					object perfTimeStr = null;
					object appDataStr = null;
					float score = 0;
					bool ok = infoDict.TryGetValue("pid", out playerId);
					if (!ok)
					{
						Debug.LogError("ScoresFetchRequest::HandleRequest - JSON object at index " + objectIndex + " misses element pid (player id). JSON Response: " + response);
						this.Result = RequestResult.InvalidResponse;
						this.callback(this);
						yield break;
					}
					ok = infoDict.TryGetValue("pname", out playerName);
					if (!ok)
					{
						Debug.LogError("ScoresFetchRequest::HandleRequest - JSON object at index " + objectIndex + " misses element pname (player name). JSON Response: " + response);
						this.Result = RequestResult.InvalidResponse;
						this.callback(this);
						yield break;
					}
					ok = infoDict.TryGetValue("s", out scoreStr);
					if (!ok)
					{
						Debug.LogError("ScoresFetchRequest::HandleRequest - JSON object at index " + objectIndex + " misses element s (score). JSON Response: " + response);
						this.Result = RequestResult.InvalidResponse;
						this.callback(this);
						yield break;
					}
					if (infoDict.ContainsKey("pt"))
					{
						ok = infoDict.TryGetValue("pt", out perfTimeStr);
						if (!ok)
						{
							Debug.LogError("ScoresFetchRequest::HandleRequest - JSON object at index " + objectIndex + " contains invalid pt (perform time). JSON Response: " + response);
							this.Result = RequestResult.InvalidResponse;
							this.callback(this);
							yield break;
						}
					}
					// "s" must arrive as a JSON string, or the cast throws. Thousands separators
					// are accepted, so "1,234.5" parses as 1234.5.
					ok = float.TryParse((string) scoreStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out score);
					if (!ok)
					{
						Debug.LogError("ScoresFetchRequest::HandleRequest - could not parse float score from s '" + scoreStr + "' in JSON object at index " + objectIndex + ". JSON Response: " + response);
						this.Result = RequestResult.InvalidResponse;
						this.callback(this);
						yield break;
					}
					DateTime perfTime;
					// Without "pt" (for example when fetchPerformTimes is off), perform time falls
					// back to the current local time.
					if (string.IsNullOrEmpty((string) perfTimeStr)) { perfTime = System.DateTime.Now; }
					else
					{
						// The pattern must stay identical to the one used when writing.
						// AssumeUniversal without AdjustToUniversal makes .NET return the value
						// converted to local time.
						ok = DateTime.TryParseExact((string) perfTimeStr, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out perfTime);
						if (!ok)
						{
							Debug.LogError("ScoresFetchRequest::HandleRequest - could not parse perform time from pt '" + perfTimeStr + "' in JSON object at index " + objectIndex + ". JSON Response: " + response);
							this.Result = RequestResult.InvalidResponse;
							this.callback(this);
							yield break;
						}
					}
					if (infoDict.ContainsKey("d"))
					{
						ok = infoDict.TryGetValue("d", out appDataStr);
						if (!ok)
						{
							Debug.LogError("ScoresFetchRequest::HandleRequest - invalid app data in JSON object at index " + objectIndex + ". JSON Response: " + response);
							this.Result = RequestResult.InvalidResponse;
							this.callback(this);
							yield break;
						}
					}
					WebScore scoreInfo = new WebScore();
					scoreInfo.scoreType = scoreType;
					scoreInfo.playerId = (string) playerId;
					scoreInfo.playerName = (string) playerName;
					scoreInfo.score = score;
					scoreInfo.performTime = perfTime;
					scoreInfo.serverSyncTime = System.DateTime.Now;
					if (!string.IsNullOrEmpty((string) appDataStr))
					{
						WebScores api = WebScores.Instance;
						// MiniJSON is the only serializer handled. Data that does not deserialize
						// to an object fails the whole fetch.
						if (api.dataSerializer == WebScores.Serializer.MiniJSON) { scoreInfo.appData = Json.Deserialize((string) appDataStr) as Dictionary<string, object>; }
						if (scoreInfo.appData == null)
						{
							Debug.LogError("ScoresFetchRequest::HandleRequest - could not deserialize app data string '" + appDataStr + "' with serializer " + api.dataSerializer);
							this.Result = RequestResult.InvalidResponse;
							this.callback(this);
							yield break;
						}
					}
					this.Scores.Add(scoreInfo);
					objectIndex++;
				}
			}
			this.Result = RequestResult.Ok;
			this.callback(this);
			yield break;
		}
	}


	// Web based score. This is returned from web scores API server.
	public class WebScore
	{
		public string playerId;
		public string playerName;
		public string scoreType;
		public float score; // Range: min=-99999 max=99999.999
		// If this is null the server will fill the value using database timestamp.
		public DateTime? performTime; // Format: yyyy-mm-dd HH:mm:ss
		// If null the request has not been made.
		// Set by the server.
		public DateTime? serverSyncTime;
		// App defined data for a score.
		public Dictionary<string, object> appData;
		// Verification data.
		public Dictionary<string, object> verifyData;

		public WebScore() { }
		public WebScore(
			string playerId,
			string playerName,
			string scoreType,
			float score,
			DateTime? performedAt = null,
			Dictionary<string, object> appData = null,
			Dictionary<string, object> verifyData = null) { this.Init(playerId, playerName, scoreType, score, performedAt, appData, verifyData); }
		/// <summary>
		/// The player must be non-null. Its public id and public name become the score's player id
		/// and name.
		/// </summary>
		public WebScore(
			AccountCore player,
			string scoreType,
			float score,
			DateTime? performedAt = null,
			Dictionary<string, object> appData = null,
			Dictionary<string, object> verifyData = null) { this.Init(player.PublicId, player.PublicName, scoreType, score, performedAt, appData, verifyData); }
		public WebScore(WebScore o)
		{
			this.playerId = o.playerId;
			this.playerName = o.playerName;
			this.scoreType = o.scoreType;
			this.score = o.score;
			this.performTime = o.performTime;
			this.serverSyncTime = o.serverSyncTime;
			// The copy gets new dictionaries, but their values are shared with the source.
			if (o.appData != null) { this.appData = new Dictionary<string, object>(o.appData); }
			if (o.verifyData != null) { this.verifyData = new Dictionary<string, object>(o.verifyData); }
		}
		private void Init(
			string playerId,
			string playerName,
			string scoreType,
			float score,
			DateTime? performedAt = null,
			Dictionary<string, object> appData = null,
			Dictionary<string, object> verifyData = null)
		{
			this.playerId = playerId;
			this.playerName = playerName;
			this.scoreType = scoreType;
			this.score = score;
			this.performTime = performedAt;
			// The caller's dictionaries are stored by reference, not copied.
			this.appData = appData;
			this.verifyData = verifyData;
		}


		public object AppDataGet(string key)
		{ return Collections.GetObject(appData, key); }
		public float? AppDataGetFloat(string key)
		{ return Collections.GetFloat(appData, key); }
		public int? AppDataGetInt(string key)
		{ return Collections.GetInt(appData, key); }
		public T[] AppDataGetArray<T>(string key)
		{ return Collections.GetArray<T>(appData, key); }
		public void AppDataSet(string key, object value)
		{
			if (appData == null)
			{
				// A null value never creates the dictionary. On an existing dictionary, it removes
				// the key.
				if (value == null) { return; }
				appData = new Dictionary<string, object>();
			}
			if (value == null && appData.ContainsKey(key)) { appData.Remove(key); }
			else { appData[key] = value; }
		}


		public override string ToString()
		{
			string str = "[WebScore playerId:" + playerId
				+ ",playerName:" + playerName
				+ ",scoreType:" + scoreType
				+ ",score:" + score
				+ (performTime == null ? string.Empty : ",performTime:" + performTime)
				+ (serverSyncTime == null ? string.Empty : ",serverSyncTime:" + serverSyncTime)
				+ (appData == null ? string.Empty : (",appData(" + appData.Count + "):{" + Strings.JoinDict(",", appData) + "}"))
				+ (verifyData == null ? string.Empty : (",verifyData(" + verifyData.Count + "):{" + Strings.JoinDict(",", verifyData) + "}"))
				+ "]";
			return str;
		}
	}


	// We need to group identical player (player id and player name) sent scores to same packages.
	//
	// Also session must belong to a player.
	public class WebScoreSendPackage
	{
		public string sessionId;
		public List<WebScore> scores;

		public WebScoreSendPackage() { }
		public override string ToString()
		{
			return "[WebScoreSendPackage sessionId=" + sessionId + " scores=" + Strings.Join(",", scores) + "]";
		}
	}
}
