// Stands in for the game's objects service (objects.php): shared data objects with access lists.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		public class WebObject
		{
			public string id, type;
			public DateTime? validTo;
			public JsonObject pubData, privData;
			public List<string> readACL = new List<string>(), writeACL = new List<string>(), manageACL = new List<string>();
			public DateTime updateTime;
		}

		public readonly Dictionary<string, WebObject> objects = new Dictionary<string, WebObject>();
		readonly Dictionary<string, int> lastLocalId = new Dictionary<string, int>();

		// Anyone reads an object without a read list; writers also read; managers also write.
		static bool CanManage(WebObject o, string pid) { return o.manageACL.Contains(pid); }
		static bool CanWrite(WebObject o, string pid) { return CanManage(o, pid) || o.writeACL.Contains(pid); }
		static bool CanRead(WebObject o, string pid) { return o.readACL.Count == 0 || CanWrite(o, pid) || o.readACL.Contains(pid); }
		static bool Live(WebObject o) { return o.validTo == null || o.validTo > DateTime.UtcNow; }

		static JsonObject View(WebObject o, string pid)
		{
			var v = new JsonObject { ["publicId"] = o.id, ["objectType"] = o.type, ["updateTime"] = Format(o.updateTime) };
			if (o.validTo != null) v["valid"] = (int)(o.validTo.Value - DateTime.UtcNow).TotalSeconds;
			if (o.pubData != null) v["pubData"] = o.pubData.DeepClone();
			if (o.privData != null && CanWrite(o, pid)) v["privData"] = o.privData.DeepClone();
			// an empty list is left out: the client can't unpack one
			if (o.readACL.Count > 0) v["readACL"] = new JsonArray(o.readACL.ConvertAll(x => (JsonNode)x).ToArray());
			if (o.writeACL.Count > 0) v["writeACL"] = new JsonArray(o.writeACL.ConvertAll(x => (JsonNode)x).ToArray());
			if (o.manageACL.Count > 0) v["manageACL"] = new JsonArray(o.manageACL.ConvertAll(x => (JsonNode)x).ToArray());
			return v;
		}

		static void ApplyACL(List<string> acl, JsonNode added, JsonNode removed)
		{
			foreach (string id in StrList(added))
				if (!acl.Contains(id))
					acl.Add(id);
			foreach (string id in StrList(removed))
				acl.Remove(id);
		}

		static void ApplyValid(WebObject o, JsonObject sent)
		{
			if (sent.ContainsKey("valid"))
				o.validTo = sent["valid"] == null ? (DateTime?)null : DateTime.UtcNow.AddSeconds(sent["valid"].GetValue<double>());
		}

		JsonObject ObjectCreate(Req r)
		{
			CheckSum(r, "cs", r.F("pid") + "," + r.F("sid"));
			string pid = SessionAccount(r.F("sid"), r.F("pid"));
			JsonObject sent = ParseJson(r.F("object")) as JsonObject;
			if (sent == null || string.IsNullOrEmpty(Str(sent["objectType"])))
				throw new FormatException("object without objectType");
			int local;
			lastLocalId.TryGetValue(pid, out local);
			lastLocalId[pid] = ++local;
			var o = new WebObject { id = ":" + pid + ":" + local, type = Str(sent["objectType"]), pubData = Clone(sent["pubData"]), privData = Clone(sent["privData"]) };
			ApplyValid(o, sent);
			ApplyACL(o.readACL, sent["readACL"], null);
			ApplyACL(o.writeACL, sent["writeACL"], null);
			ApplyACL(o.manageACL, sent["manageACL"], null);
			ApplyACL(o.manageACL, new JsonArray(pid), null);
			o.updateTime = NextUpdateTime(o.updateTime);
			objects[o.id] = o;
			return new JsonObject { ["id"] = o.id, ["ut"] = Format(o.updateTime) };
		}

		// objchanges: publicId, changed fields, "valid":null when the validity was removed, *Removals, ACL additions and *ACLRemovals.
		JsonObject ObjectUpdate(Req r)
		{
			CheckSum(r, "cs", r.F("pid") + "," + r.F("sid"));
			string pid = SessionAccount(r.F("sid"), r.F("pid"));
			JsonObject changes = ParseJson(r.F("objchanges")) as JsonObject;
			if (changes == null)
				throw new FormatException("objchanges is not an object");
			WebObject o;
			if (!objects.TryGetValue(Str(changes["publicId"]) ?? "", out o) || !Live(o))
				throw new Fail(TargetNotFound);
			bool aclChanges = false;
			foreach (string k in new[] { "readACL", "writeACL", "manageACL", "readACLRemovals", "writeACLRemovals", "manageACLRemovals" })
				aclChanges |= changes.ContainsKey(k);
			if (!CanWrite(o, pid) || (aclChanges && !CanManage(o, pid)))
				throw new Fail(AccessDenied, new JsonObject { ["object"] = View(o, pid) });
			if (r.F("ut") != null && r.F("ut") != Format(o.updateTime))
				throw new Fail(ConcurrentChange, new JsonObject { ["object"] = View(o, pid) });
			if (changes["objectType"] != null)
				o.type = Str(changes["objectType"]);
			ApplyValid(o, changes);
			o.pubData = ApplyData(o.pubData, changes["pubData"], changes["pubDataRemovals"]);
			o.privData = ApplyData(o.privData, changes["privData"], changes["privDataRemovals"]);
			ApplyACL(o.readACL, changes["readACL"], changes["readACLRemovals"]);
			ApplyACL(o.writeACL, changes["writeACL"], changes["writeACLRemovals"]);
			ApplyACL(o.manageACL, changes["manageACL"], changes["manageACLRemovals"]);
			o.updateTime = NextUpdateTime(o.updateTime);
			return new JsonObject { ["ut"] = Format(o.updateTime) };
		}

		// filters: [{"objectTypes","objectIds","excludedObjectIds":[...], "limit", "pubDataConstraints"}]: the live objects the player may read.
		JsonObject ObjectFetch(Req r)
		{
			CheckSum(r, "cs", r.F("pid") + "," + r.F("sid"));
			string pid = SessionAccount(r.F("sid"), r.F("pid"));
			var found = new List<WebObject>();
			foreach (JsonNode f in ParseJson(r.F("filters")) as JsonArray ?? new JsonArray())
			{
				int n = 0, limit = Limit(f["limit"]);
				foreach (WebObject o in objects.Values)
				{
					if (n >= limit)
						break;
					if (!Live(o) || !CanRead(o, pid) || (f["objectTypes"] != null && !StrList(f["objectTypes"]).Contains(o.type))
						|| (f["objectIds"] != null && !StrList(f["objectIds"]).Contains(o.id)) || StrList(f["excludedObjectIds"]).Contains(o.id)
						|| !MatchConstraints(o.pubData, f["pubDataConstraints"]))
						continue;
					n++;
					if (!found.Contains(o))
						found.Add(o);
				}
			}
			var res = new JsonObject { ["oc"] = found.Count };
			for (int i = 0; i < found.Count; i++)
				res["o" + i] = View(found[i], pid);
			return res;
		}
	}
}
