// Stands in for the game's accounts service (accounts.php): accounts, credentials and sessions.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		// Credential methods as the client's ElriNex.AuthMethod numbers them.
		public const int EmailAndPassword = 0, Facebook = 1, GameCenter = 2, GooglePlayGames = 3, SecretKey = 4;

		public class Account
		{
			public string id, name, email, fbId, gcId, gpgId;
			public JsonObject pubData, privData;
			public DateTime updateTime;
		}

		class Credential
		{
			public int method;
			public string id, key;
			public Account account;
		}

		public readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		public readonly List<string> passwordResets = new List<string>();
		readonly Dictionary<string, Credential> credentials = new Dictionary<string, Credential>();
		int nextAccountId = 1000;

		static string CredKey(int method, string id) { return method + ":" + id; }

		Credential FindCredential(int method, string id)
		{
			Credential c;
			return credentials.TryGetValue(CredKey(method, id), out c) ? c : null;
		}

		static int Method(string s)
		{
			int m;
			if (!int.TryParse(s, out m) || m < EmailAndPassword || m > SecretKey)
				throw new Fail(InvalidCredentials);
			return m;
		}

		static void SetIdField(Account a, int method, string id)
		{
			switch (method)
			{
				case EmailAndPassword: a.email = id; break;
				case Facebook: a.fbId = id; break;
				case GameCenter: a.gcId = id; break;
				case GooglePlayGames: a.gpgId = id; break;
			}
		}

		void RemoveCredential(Credential c)
		{
			credentials.Remove(CredKey(c.method, c.id));
			SetIdField(c.account, c.method, null);
		}

		// Email and secret key credentials need a key; social ones come without their token.
		static void CheckNewCredential(int method, string id, string key)
		{
			if (string.IsNullOrEmpty(id) || ((method == EmailAndPassword || method == SecretKey) && string.IsNullOrEmpty(key)))
				throw new Fail(InvalidCredentials);
		}

		// An account holds one credential of each method, but may hold several secret keys.
		void AddCredential(Account a, int method, string id, string key)
		{
			if (method != SecretKey)
				foreach (Credential old in new List<Credential>(credentials.Values))
					if (old.account == a && old.method == method)
						RemoveCredential(old);
			credentials[CredKey(method, id)] = new Credential { method = method, id = id, key = key, account = a };
			SetIdField(a, method, id);
		}

		// own: the account's own view (ids, private data); otherwise the public one, with pubData when asked.
		static JsonObject View(Account a, bool own, bool data)
		{
			var o = new JsonObject { ["publicId"] = a.id, ["publicName"] = a.name, ["updateTime"] = Format(a.updateTime) };
			if (own && a.email != null) o["email"] = a.email;
			if (a.fbId != null) o["fbId"] = a.fbId;
			if (a.gcId != null) o["gcId"] = a.gcId;
			if (a.gpgId != null) o["gpgId"] = a.gpgId;
			if ((own || data) && a.pubData != null) o["pubData"] = a.pubData.DeepClone();
			if (own && a.privData != null) o["privData"] = a.privData.DeepClone();
			return o;
		}

		// The client's update time must be the stored one, else the change is concurrent: answer with the stored account.
		static void CheckUpdateTime(Req r, Account a)
		{
			string ut = r.F("ut");
			if (ut != null && ut != Format(a.updateTime))
				throw new Fail(ConcurrentChange, new JsonObject { ["account"] = View(a, true, true) });
		}

		JsonObject Updated(Account a)
		{
			a.updateTime = NextUpdateTime(a.updateTime);
			return new JsonObject { ["ut"] = Format(a.updateTime) };
		}

		JsonObject AccountCreate(Req r)
		{
			JsonObject sent = ParseJson(r.F("account")) as JsonObject;
			if (sent == null)
				throw new FormatException("account is not an object");
			string name = Str(sent["publicName"]) ?? "";
			CheckSum(r, "cs", name + "," + r.F("authm") + "," + r.F("id"));
			int method = Method(r.F("authm"));
			if (FindCredential(method, r.F("id")) != null)
				throw new Fail(ReservedCredential);
			CheckNewCredential(method, r.F("id"), r.F("key"));
			var a = new Account { id = (nextAccountId++).ToString(), name = name, pubData = Clone(sent["pubData"]), privData = Clone(sent["privData"]) };
			AddCredential(a, method, r.F("id"), r.F("key"));
			a.updateTime = NextUpdateTime(a.updateTime);
			accounts[a.id] = a;
			return new JsonObject { ["account"] = View(a, true, true), ["session"] = NewSession(a.id) };
		}

		JsonObject AccountLogin(Req r)
		{
			CheckSum(r, "cs", r.F("authm") + "," + r.F("id"));
			Credential c = FindCredential(Method(r.F("authm")), r.F("id"));
			if (c == null || (c.key != null && c.key != r.F("key")))
				throw new Fail(InvalidCredentials);
			var res = new JsonObject { ["session"] = NewSession(c.account.id) };
			if (r.F("ut") != Format(c.account.updateTime))
				res["account"] = View(c.account, true, true);
			return res;
		}

		// Filters: [{"pids"|"fbIds"|"gcIds"|"gpgIds":[...], "limit":n, "pubDataConstraints":[...]}]; every given criterion must hold.
		JsonObject AccountFetch(Req r)
		{
			SessionAccount(r.F("sid"), r.F("aid"));
			CheckSum(r, "cs", r.F("filters"));
			var found = new List<Account>();
			JsonArray filters = ParseJson(r.F("filters")) as JsonArray;
			if (filters != null)
				foreach (JsonNode f in filters)
				{
					int n = 0, limit = Limit(f["limit"]);
					foreach (Account a in accounts.Values)
					{
						if (n >= limit)
							break;
						if ((f["pids"] != null && !StrList(f["pids"]).Contains(a.id)) || (f["fbIds"] != null && !StrList(f["fbIds"]).Contains(a.fbId))
							|| (f["gcIds"] != null && !StrList(f["gcIds"]).Contains(a.gcId)) || (f["gpgIds"] != null && !StrList(f["gpgIds"]).Contains(a.gpgId))
							|| !MatchConstraints(a.pubData, f["pubDataConstraints"]))
							continue;
						n++;
						if (!found.Contains(a))
							found.Add(a);
					}
				}
			var res = new JsonObject { ["pc"] = found.Count };
			for (int i = 0; i < found.Count; i++)
				res["p" + i] = View(found[i], false, r.F("fd") == "1");
			return res;
		}

		JsonObject CredentialAdd(Req r)
		{
			SessionAccount(r.F("sid"), r.F("aid"));
			CheckSum(r, "cs", r.F("aid") + "," + r.F("authm") + "," + r.F("sid"));
			Account a = accounts[r.F("aid")];
			CheckUpdateTime(r, a);
			int method = Method(r.F("authm"));
			Credential c = FindCredential(method, r.F("id"));
			if (c != null && c.account != a)
				throw new Fail(ReservedCredential);
			CheckNewCredential(method, r.F("id"), r.F("key"));
			if (c == null)
				AddCredential(a, method, r.F("id"), r.F("key"));
			return Updated(a);
		}

		JsonObject CredentialRemove(Req r)
		{
			SessionAccount(r.F("sid"), r.F("aid"));
			CheckSum(r, "cs", r.F("aid") + "," + r.F("authm") + "," + r.F("sid"));
			Account a = accounts[r.F("aid")];
			CheckUpdateTime(r, a);
			Credential c = FindCredential(Method(r.F("authm")), r.F("id"));
			if (c == null || c.account != a)
				throw new Fail(TargetNotFound);
			RemoveCredential(c);
			return Updated(a);
		}

		// plrchanges: publicId, publicName when changed, pubData/privData changed keys, pubDataRemovals/privDataRemovals.
		JsonObject PlayerUpdate(Req r)
		{
			JsonObject changes = ParseJson(r.F("plrchanges")) as JsonObject;
			if (changes == null)
				throw new FormatException("plrchanges is not an object");
			CheckSum(r, "cs", Str(changes["publicId"]) + "," + r.F("sid"));
			if (SessionAccount(r.F("sid")) != Str(changes["publicId"]))
				throw new Fail(AccessDenied);
			Account a = accounts[Str(changes["publicId"])];
			CheckUpdateTime(r, a);
			if (changes["publicName"] != null)
				a.name = Str(changes["publicName"]);
			a.pubData = ApplyData(a.pubData, changes["pubData"], changes["pubDataRemovals"]);
			a.privData = ApplyData(a.privData, changes["privData"], changes["privDataRemovals"]);
			return Updated(a);
		}

		// rm<i>/rid<i>: credentials to remove; am<i>/aid<i>/ak<i>: to add; mvm<i>/mvaid<i>/mvsid<i>: methods to move here from another account
		// whose session is given. Checked as a whole before anything changes.
		JsonObject CredentialsManage(Req r)
		{
			SessionAccount(r.F("sid"), r.F("aid"));
			CheckSum(r, "cs", r.F("aid") + "," + r.F("sid"));
			Account a = accounts[r.F("aid")];
			CheckUpdateTime(r, a);
			for (int i = 0; r.F("am" + i) != null; i++)
			{
				Credential c = FindCredential(Method(r.F("am" + i)), r.F("aid" + i));
				if (c != null && c.account != a)
					throw new Fail(ReservedCredential);
				CheckNewCredential(Method(r.F("am" + i)), r.F("aid" + i), r.F("ak" + i));
			}
			for (int i = 0; r.F("mvm" + i) != null; i++)
			{
				Method(r.F("mvm" + i));
				SessionAccount(r.F("mvsid" + i), r.F("mvaid" + i));
			}
			for (int i = 0; r.F("rm" + i) != null; i++)
			{
				Credential c = FindCredential(Method(r.F("rm" + i)), r.F("rid" + i));
				if (c != null && c.account == a)
					RemoveCredential(c);
			}
			for (int i = 0; r.F("am" + i) != null; i++)
				if (FindCredential(Method(r.F("am" + i)), r.F("aid" + i)) == null)
					AddCredential(a, Method(r.F("am" + i)), r.F("aid" + i), r.F("ak" + i));
			for (int i = 0; r.F("mvm" + i) != null; i++)
			{
				int method = Method(r.F("mvm" + i));
				Account source = accounts[r.F("mvaid" + i)];
				if (source == a)
					continue;
				foreach (Credential c in new List<Credential>(credentials.Values))
					if (c.account == source && c.method == method)
					{
						RemoveCredential(c);
						AddCredential(a, method, c.id, c.key);
					}
				source.updateTime = NextUpdateTime(source.updateTime);
			}
			return Updated(a);
		}

		JsonObject PasswordReset(Req r)
		{
			CheckSum(r, "cs", r.F("id"));
			if (FindCredential(EmailAndPassword, r.F("id")) == null)
				throw new Fail(TargetNotFound);
			passwordResets.Add(r.F("id"));
			return new JsonObject();
		}
	}
}
