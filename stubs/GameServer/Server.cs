// Stands in for the game's web services (accounts.php, scores2.php, objects.php): in memory, on loopback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public partial class Server
	{
		public const string DefaultAppId = "fenvizo";
		public const string DefaultAppKey = "fenvizo-local-key";
		public const int ObsoleteGameVersion = 100, ReservedCredential = 300, InvalidCredentials = 400,
			ConcurrentChange = 500, TargetNotFound = 600, AccessDenied = 700;

		public readonly string appId, appKey;
		public string minVersion;
		public int sessionSeconds = 3600;
		public TextWriter log;
		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

		HttpListener listener;
		Thread thread;
		readonly Dictionary<string, KeyValuePair<string, DateTime>> sessions = new Dictionary<string, KeyValuePair<string, DateTime>>();

		public Server(string appId = DefaultAppId, string appKey = DefaultAppKey)
		{
			this.appId = appId;
			this.appKey = appKey;
		}

		// port 0: a free loopback port; the one taken is in Port.
		public void Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener = new HttpListener();
			listener.Prefixes.Add(Url);
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			thread.Start();
		}

		public void Stop()
		{
			if (listener == null)
				return;
			listener.Close();
			thread.Join(2000);
			listener = null;
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch (Exception) { return; }
				try { Handle(ctx); }
				catch (Exception e) { if (log != null) log.WriteLine("GameServer - " + e.Message); }
			}
		}

		class Fail : Exception
		{
			public readonly int code;
			public readonly JsonObject body;
			public Fail(int code, JsonObject body = null) { this.code = code; this.body = body; }
		}

		class Req
		{
			public string service, action, ver;
			public bool fetchPerformTimes;
			public readonly Dictionary<string, string> form = new Dictionary<string, string>();
			public string F(string key) { string v; return form.TryGetValue(key, out v) ? v : null; }
		}

		void Handle(HttpListenerContext ctx)
		{
			var r = new Req();
			string path = ctx.Request.Url.AbsolutePath;
			r.service = path.Substring(path.LastIndexOf('/') + 1);
			r.action = ctx.Request.QueryString["action"];
			r.ver = ctx.Request.QueryString["ver"];
			r.fetchPerformTimes = ctx.Request.QueryString["fetchptimes"] != "0";
			string body;
			using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			ParseForm(body, r.form);

			int status = 200;
			JsonObject res;
			lock (this)
			{
				try
				{
					if (ctx.Request.QueryString["gid"] != appId)
						throw new Fail(AccessDenied);
					if (minVersion != null && CompareVersions(r.ver, minVersion) < 0)
						throw new Fail(ObsoleteGameVersion);
					res = Dispatch(r);
				}
				catch (Fail f)
				{
					res = f.body ?? new JsonObject();
					res["Error"] = f.code;
				}
				catch (Exception e)
				{
					status = 400;
					res = new JsonObject { ["message"] = e.Message };
				}
			}
			byte[] bytes = Encoding.UTF8.GetBytes(res.ToJsonString());
			if (log != null)
				log.WriteLine(r.service + " " + r.action + " -> " + (status != 200 ? "HTTP " + status : (res.ContainsKey("Error") ? "Error " + res["Error"] : "ok")));
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		JsonObject Dispatch(Req r)
		{
			switch (r.service + " " + r.action)
			{
				case "accounts.php time": return new JsonObject { ["t"] = Format(DateTime.UtcNow) };
				case "accounts.php create": return AccountCreate(r);
				case "accounts.php login": return AccountLogin(r);
				case "accounts.php fetch": return AccountFetch(r);
				case "accounts.php credadd": return CredentialAdd(r);
				case "accounts.php credrm": return CredentialRemove(r);
				case "accounts.php plrupdate": return PlayerUpdate(r);
				case "accounts.php credmg": return CredentialsManage(r);
				case "accounts.php spassreset": return PasswordReset(r);
				case "scores2.php add": return ScoresWrite(r, false);
				case "scores2.php overwrite": return ScoresWrite(r, true);
				case "scores2.php fetch": return ScoresFetch(r);
				case "objects.php create": return ObjectCreate(r);
				case "objects.php update": return ObjectUpdate(r);
				case "objects.php fetch": return ObjectFetch(r);
			}
			throw new ArgumentException("unknown action '" + r.action + "' on '" + r.service + "'");
		}

		// The body as the client's WWWForm sends it: application/x-www-form-urlencoded.
		static void ParseForm(string body, Dictionary<string, string> form)
		{
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
		}

		void CheckSum(Req r, string field, string payload)
		{
			if (r.F(field) != Sha1(appKey + ":" + payload))
				throw new Fail(AccessDenied);
		}

		// As the client's Crypt.sha1: ASCII bytes (other characters become '?'), lowercase hex.
		public static string Sha1(string s)
		{
			return Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(s))).ToLowerInvariant();
		}

		static int CompareVersions(string a, string b)
		{
			string[] x = (a ?? "").Split('.'), y = b.Split('.');
			for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
			{
				int p, q;
				int.TryParse(i < x.Length ? x[i] : "0", out p);
				int.TryParse(i < y.Length ? y[i] : "0", out q);
				if (p != q)
					return p.CompareTo(q);
			}
			return 0;
		}

		const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

		static string Format(DateTime utc) { return utc.ToString(TimeFormat, CultureInfo.InvariantCulture); }

		static DateTime? ParseTime(string s)
		{
			DateTime t;
			if (DateTime.TryParseExact(s, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out t))
				return t;
			return null;
		}

		// A new update time, in whole seconds and always later than the previous one, so that every change has its own.
		static DateTime NextUpdateTime(DateTime previous)
		{
			DateTime now = DateTime.UtcNow;
			now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
			return now > previous ? now : previous.AddSeconds(1);
		}

		static string NewId()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
		}

		JsonObject NewSession(string accountId)
		{
			string sid = NewId();
			sessions[sid] = new KeyValuePair<string, DateTime>(accountId, DateTime.UtcNow.AddSeconds(sessionSeconds));
			return new JsonObject { ["id"] = sid, ["aid"] = accountId, ["valid"] = sessionSeconds };
		}

		// The account of a live session; when accountId is given, the session must be that account's.
		string SessionAccount(string sid, string accountId = null)
		{
			KeyValuePair<string, DateTime> s;
			if (sid == null || !sessions.TryGetValue(sid, out s) || s.Value < DateTime.UtcNow || (accountId != null && s.Key != accountId))
				throw new Fail(AccessDenied);
			return s.Key;
		}

		static JsonNode ParseJson(string s)
		{
			if (s == null)
				throw new FormatException("missing JSON field");
			return JsonNode.Parse(s);
		}

		static string Str(JsonNode n)
		{
			return n == null ? null : n.GetValueKind() == System.Text.Json.JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
		}

		static List<string> StrList(JsonNode n)
		{
			var list = new List<string>();
			if (n is JsonArray)
				foreach (JsonNode e in (JsonArray)n)
					list.Add(Str(e));
			return list;
		}

		static JsonObject Clone(JsonNode n) { return n is JsonObject ? (JsonObject)n.DeepClone() : null; }

		// Sets the changed keys and deletes the removed ones of a stored data object.
		static JsonObject ApplyData(JsonObject data, JsonNode changes, JsonNode removals)
		{
			if (changes is JsonObject)
				foreach (var kv in (JsonObject)changes)
				{
					if (data == null)
						data = new JsonObject();
					data[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
				}
			if (removals is JsonObject && data != null)
				foreach (var kv in (JsonObject)removals)
					data.Remove(kv.Key);
			return data;
		}

		// A pubDataConstraints entry: {"k":key,"f":{"op":"eq"|"like","v":value}}.
		static bool MatchConstraints(JsonObject data, JsonNode constraints)
		{
			if (!(constraints is JsonArray))
				return true;
			foreach (JsonNode c in (JsonArray)constraints)
			{
				JsonNode value = data == null ? null : data[Str(c["k"])];
				JsonNode f = c["f"];
				string op = Str(f["op"]);
				if (op == "eq" && !JsonNode.DeepEquals(value, f["v"]))
					return false;
				if (op == "like" && (value == null || !SqlLike(Str(f["v"]), Str(value))))
					return false;
			}
			return true;
		}

		// SQL LIKE, as the client's Strings.SqlLike: % any run, _ any one character, case ignored.
		static bool SqlLike(string pattern, string value)
		{
			string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern ?? "").Replace("%", ".*").Replace("_", ".") + "$";
			return System.Text.RegularExpressions.Regex.IsMatch(value ?? "", regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
		}

		static int Limit(JsonNode n)
		{
			int limit;
			return n != null && int.TryParse(Str(n), out limit) && limit > 0 ? limit : int.MaxValue;
		}
	}
}
