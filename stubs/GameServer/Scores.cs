// Stands in for the game's scores service (scores2.php): scores kept per player and score type, fetched by filters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		public class Score
		{
			public string playerId, playerName, scoreType, text, data;
			public float value;
			public DateTime performTime;
			public long seq;
		}

		public readonly List<Score> scores = new List<Score>();
		long nextScore;

		static bool ParseScore(string s, out float value)
		{
			return float.TryParse((s ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
				&& value >= -99999f && value <= 99999.999f;
		}

		// scores: [{"pid","sid","pname","scores":[{"sct","scores":[{"s","d","vd","pt"}]}]}]. Each package needs its player's live session.
		// add keeps every score; overwrite first drops the player's earlier scores of that type. Unreadable scores are ignored.
		JsonObject ScoresWrite(Req r, bool overwrite)
		{
			CheckSum(r, "scs", r.F("scores"));
			JsonArray packages = ParseJson(r.F("scores")) as JsonArray;
			if (packages == null)
				throw new FormatException("scores is not an array");
			foreach (JsonNode p in packages)
				SessionAccount(Str(p["sid"]), Str(p["pid"]));
			int written = 0, ignored = 0;
			foreach (JsonNode p in packages)
			{
				string pid = Str(p["pid"]);
				foreach (JsonNode t in p["scores"] as JsonArray ?? new JsonArray())
				{
					string sct = Str(t["sct"]);
					if (overwrite)
						scores.RemoveAll(x => x.playerId == pid && x.scoreType == sct);
					foreach (JsonNode n in t["scores"] as JsonArray ?? new JsonArray())
					{
						float value;
						DateTime? pt = n["pt"] == null ? DateTime.UtcNow : ParseTime(Str(n["pt"]));
						if (string.IsNullOrEmpty(sct) || !ParseScore(Str(n["s"]), out value) || pt == null)
						{
							ignored++;
							continue;
						}
						scores.Add(new Score { playerId = pid, playerName = Str(p["pname"]) ?? "", scoreType = sct, text = Str(n["s"]), value = value,
							data = Str(n["d"]), performTime = pt.Value, seq = nextScore++ });
						written++;
					}
				}
			}
			return new JsonObject { ["hs"] = written, ["is"] = ignored };
		}

		// filters: [{"scts","pids","epids","sct_likes" (comma lists), "top":"true", "order_by" 1 score/2 time, "ordering" 1 asc/2 desc,
		// "limit", "minpt","maxpt" (UTC), "mins","maxs"}]. With top, each player has one entry per type: the sum of the player's
		// matching scores (the total over all time, or over the period that minpt/maxpt give), with the name and data last written and the latest time.
		JsonObject ScoresFetch(Req r)
		{
			CheckSum(r, "fcs", r.F("filters"));
			var result = new JsonObject();
			int count = 0;
			foreach (JsonNode f in ParseJson(r.F("filters")) as JsonArray ?? new JsonArray())
			{
				Func<string, List<string>> list = k => f[k] == null ? null : new List<string>(Str(f[k]).Split(','));
				List<string> types = list("scts"), pids = list("pids"), epids = list("epids"), likes = list("sct_likes");
				DateTime? minpt = f["minpt"] == null ? null : ParseTime(Str(f["minpt"])), maxpt = f["maxpt"] == null ? null : ParseTime(Str(f["maxpt"]));
				List<Score> found = scores.FindAll(x => (types == null || types.Contains(x.scoreType)) && (pids == null || pids.Contains(x.playerId))
					&& (epids == null || !epids.Contains(x.playerId)) && (likes == null || likes.Exists(l => SqlLike(l, x.scoreType)))
					&& (minpt == null || x.performTime >= minpt) && (maxpt == null || x.performTime <= maxpt));
				if (Str(f["top"]) == "true")
				{
					var totals = new List<Score>();
					foreach (Score x in found)
					{
						Score t = totals.Find(e => e.playerId == x.playerId && e.scoreType == x.scoreType);
						if (t == null)
							totals.Add(t = new Score { playerId = x.playerId, scoreType = x.scoreType, seq = x.seq, performTime = x.performTime });
						t.value += x.value;
						t.text = t.value.ToString(CultureInfo.InvariantCulture);
						t.playerName = x.playerName;
						t.data = x.data;
						if (x.performTime > t.performTime)
							t.performTime = x.performTime;
					}
					found = totals;
				}
				float min, max;
				if (f["mins"] != null && ParseScore(Str(f["mins"]), out min))
					found.RemoveAll(x => x.value < min);
				if (f["maxs"] != null && ParseScore(Str(f["maxs"]), out max))
					found.RemoveAll(x => x.value > max);
				IEnumerable<Score> ordered = found;
				bool ascending = Str(f["ordering"]) == "1";
				if (Str(f["order_by"]) == "1")
					ordered = ascending ? found.OrderBy(x => x.value) : found.OrderByDescending(x => x.value);
				else if (Str(f["order_by"]) == "2")
					ordered = ascending ? found.OrderBy(x => x.performTime) : found.OrderByDescending(x => x.performTime);
				foreach (Score x in ordered.Take(Limit(f["limit"])))
				{
					if (!result.ContainsKey(x.scoreType))
						result[x.scoreType] = new JsonArray();
					var e = new JsonObject { ["pid"] = x.playerId, ["pname"] = x.playerName, ["s"] = x.text };
					if (r.fetchPerformTimes)
						e["pt"] = Format(x.performTime);
					if (x.data != null)
						e["d"] = x.data;
					((JsonArray)result[x.scoreType]).Add(e);
					count++;
				}
			}
			return new JsonObject { ["scores"] = count == 0 ? null : result };
		}
	}
}
