/*
 * Keeps a sorted, in-memory table of WebScore entries with an optional size cap and an optional
 * time window. Add is the one insertion path. It checks performTime against the window, finds the
 * insertion index from the sort order, keeps one best entry per player in ranking mode, then trims
 * to MaxEntries. Setters that change the ordering, switch to ranking mode or narrow the window
 * call ReAddEntries, which passes every entry through Add again so entries that no longer qualify
 * drop out. The lookups rely on this sort order, so the first entry found for a player is that
 * player's top-ranked one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	public class HighScoreList
	{
		public enum SortOrder
		{
			Descending,
			Ascending
		}

		/// <summary>
		/// Descending puts higher scores first and Ascending puts lower scores first; Add, the
		/// lookups and IsPlayersBestScore all use this to decide which side is better.
		/// </summary>
		[SerializeField]
		private SortOrder _ordering;

		public string listName;

		/// <summary>
		/// In RankingList mode, Add keeps only each player's best entry and rejects scores that do
		/// not beat it.
		/// </summary>
		[SerializeField]
		private HighScoreListType _listType;

		/// <summary>
		/// Optional inclusive window on performTime, or on the current time for entries without
		/// one; Add rejects entries outside it.
		/// </summary>
		[SerializeField]
		private DateTime? _scoresKeepStart;

		[SerializeField]
		private DateTime? _scoresKeepEnd;

		/// <summary>
		/// Zero means no cap; otherwise Add and the MaxEntries setter cut entries from the tail
		/// beyond this count.
		/// </summary>
		[SerializeField]
		private int _maxEntries;

		public List<WebScore> Entries { get; set; }

		public SortOrder Ordering
		{
			get
			{
				return _ordering;
			}
			set
			{
				// Re-adding the existing entries re-sorts them under the new order.
				_ordering = value;
				ReAddEntries();
			}
		}

		public HighScoreListType ListType
		{
			get
			{
				return _listType;
			}
			set
			{
				if (_listType != value)
				{
					_listType = value;
					// Only a switch into ranking mode re-adds entries, which collapses each
					// player's duplicates to their best; leaving ranking mode keeps the entries as
					// they are.
					if (_listType == HighScoreListType.RankingList)
					{
						ReAddEntries();
					}
				}
			}
		}

		public int MaxEntries
		{
			get
			{
				return _maxEntries;
			}
			set
			{
				// Drops the worst entries at once; a value of 0 or less removes nothing.
				if (value > 0 && Entries.Count > value)
				{
					Entries.RemoveRange(value, Entries.Count - value);
				}
				_maxEntries = value;
			}
		}

		public DateTime? ScoresKeepStart
		{
			get
			{
				return _scoresKeepStart;
			}
			set
			{
				DateTime? oldStart = _scoresKeepStart;
				_scoresKeepStart = value;
				// Only a start that moves later, or one set where there was none, can exclude
				// existing entries, so only then are entries re-added; widening the window cannot
				// bring back entries already dropped.
				if (value.HasValue && (!oldStart.HasValue || oldStart.Value < value.Value))
				{
					ReAddEntries();
				}
			}
		}

		public DateTime? ScoresKeepEnd
		{
			get
			{
				return _scoresKeepEnd;
			}
			set
			{
				DateTime? oldEnd = _scoresKeepEnd;
				_scoresKeepEnd = value;
				// Mirrors the start setter: only an end that moves earlier, or one newly set,
				// triggers a re-add.
				if (value.HasValue && (!oldEnd.HasValue || oldEnd.Value > value.Value))
				{
					ReAddEntries();
				}
			}
		}

		public HighScoreList()
		{
			Entries = new List<WebScore>();
			ListType = HighScoreListType.HighScoresList;
			Ordering = SortOrder.Descending;
		}

		public HighScoreList(string listName, HighScoreListType listType, int maxEntries)
		{
			Entries = new List<WebScore>();
			this.listName = listName;
			ListType = listType;
			MaxEntries = maxEntries;
		}

		public HighScoreList(HighScoreList o)
		{
			// Fields are copied directly, bypassing the setters, so no re-add runs; the new list
			// holds the same WebScore objects.
			Entries = new List<WebScore>(o.Entries);
			listName = o.listName;
			_listType = o._listType;
			_maxEntries = o._maxEntries;
			_ordering = o._ordering;
			_scoresKeepStart = o._scoresKeepStart;
			_scoresKeepEnd = o._scoresKeepEnd;
		}

		public HighScoreList(HighScoreList o, WebScoresFilter addFilter)
		{
			Entries = new List<WebScore>();
			listName = o.listName;
			_listType = o._listType;
			_maxEntries = o._maxEntries;
			_ordering = o._ordering;
			_scoresKeepStart = o._scoresKeepStart;
			_scoresKeepEnd = o._scoresKeepEnd;
			// The settings are copied before this loop, so each matching entry goes through Add
			// under the source list's window, cap and ranking rules.
			for (int i = 0; i < o.Entries.Count; i++)
			{
				WebScore webScore = o.Entries[i];
				if (addFilter.Matches(webScore))
				{
					Add(webScore);
				}
			}
		}

		/// <summary>
		/// Sends each current entry through Add in its old order on a fresh list, which reapplies
		/// the sort order, the window, the cap and ranking deduplication.
		/// </summary>
		private void ReAddEntries()
		{
			if (Entries.Count == 0)
			{
				return;
			}
			List<WebScore> oldEntries = Entries;
			Entries = new List<WebScore>();
			foreach (WebScore item in oldEntries)
			{
				Add(item);
			}
		}

		public void Clear()
		{
			Entries.Clear();
		}

		public int Count
		{
			get
			{
				return Entries.Count;
			}
		}

		/// <summary>
		/// True as soon as any entry has a different player id; an empty list gives false.
		/// </summary>
		public bool HasOtherPlayersThan(string playerId)
		{
			foreach (WebScore entry in Entries)
			{
				if (entry.playerId.CompareTo(playerId) != 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Because the list is sorted, the player's first entry holds their top-ranked score.
		/// </summary>
		public float? GetBestScore(string playerId)
		{
			foreach (WebScore entry in Entries)
			{
				if (entry.playerId.CompareTo(playerId) == 0)
				{
					return entry.score;
				}
			}
			return null;
		}

		/// <summary>
		/// Zero-based position of the player's first entry; for example, entries [A, B, A] and B
		/// give 1.
		/// </summary>
		public int? GetBestRank(string playerId)
		{
			int rank = 0;
			foreach (WebScore entry in Entries)
			{
				if (entry.playerId.CompareTo(playerId) == 0)
				{
					return rank;
				}
				rank++;
			}
			return null;
		}

		/// <summary>
		/// Keeps only this player's entries, in their existing order.
		/// </summary>
		public void DropOutEveryoneBut(string playerId)
		{
			List<WebScore> list = new List<WebScore>();
			foreach (WebScore entry in Entries)
			{
				if (entry.playerId.CompareTo(playerId) == 0)
				{
					list.Add(entry);
				}
			}
			Entries = list;
		}

		public int? GetIndex(WebScore entry)
		{
			for (int i = 0; i < Entries.Count; i++)
			{
				if (Entries[i] == entry)
				{
					return i;
				}
			}
			return null;
		}

		public string GetName(int index)
		{
			if (index >= 0 && index < Entries.Count)
			{
				return Entries[index].playerName;
			}
			return null;
		}

		public string GetPlayerId(int index)
		{
			if (index >= 0 && index < Entries.Count)
			{
				return Entries[index].playerId;
			}
			return null;
		}

		public float? GetScore(int index)
		{
			if (index >= 0 && index < Entries.Count)
			{
				return Entries[index].score;
			}
			return null;
		}

		public DateTime? GetDate(int index)
		{
			if (index >= 0 && index < Entries.Count)
			{
				return Entries[index].performTime;
			}
			return null;
		}

		public WebScore GetBestEntry(string playerId)
		{
			foreach (WebScore entry in Entries)
			{
				if (entry.playerId.CompareTo(playerId) == 0)
				{
					return entry;
				}
			}
			return null;
		}

		public bool RemoveEntry(WebScore entry)
		{
			return Entries.Remove(entry);
		}

		public int RemoveEntries(string playerId)
		{
			return Entries.RemoveAll((WebScore x) => x.playerId == playerId);
		}

		/// <summary>
		/// Both bounds are strict, so with min 10 and max 20, scores of exactly 10 or 20 are left
		/// out; results keep list order.
		/// </summary>
		public List<WebScore> GetEntriesBetweenExclusive(float minScore, float maxScore, string excludePlayerId = null)
		{
			List<WebScore> list = new List<WebScore>();
			foreach (WebScore entry in Entries)
			{
				if (entry.score > minScore && entry.score < maxScore && (excludePlayerId == null || excludePlayerId.CompareTo(entry.playerId) != 0))
				{
					list.Add(entry);
				}
			}
			return list;
		}

		/// <summary>
		/// Rewrites the id and name on every matching entry, including the "pn" value in appData
		/// when present, and returns how many entries changed.
		/// </summary>
		public int ChangePlayerIdentity(string oldPlayerId, string newPlayerId, string newName)
		{
			if (oldPlayerId == null)
			{
				Debug.LogError("HighScoreList::ChangePlayerIdentity - called with null oldPlayerId");
				return 0;
			}
			if (newPlayerId == null)
			{
				Debug.LogError("HighScoreList::ChangePlayerIdentity - called with null newPlayerId");
				return 0;
			}
			if (newName == null)
			{
				Debug.LogError("HighScoreList::ChangePlayerIdentity - called with null newName");
				return 0;
			}
			int changed = 0;
			foreach (WebScore entry in Entries)
			{
				if (entry.playerId.CompareTo(oldPlayerId) == 0)
				{
					entry.playerId = newPlayerId;
					entry.playerName = newName;
					if (entry.appData != null)
					{
						entry.appData["pn"] = newName;
					}
					changed++;
				}
			}
			// Renamed entries may now duplicate entries already held under newPlayerId, so ranking
			// mode re-adds everything to keep only the best.
			if (changed > 0 && ListType == HighScoreListType.RankingList)
			{
				ReAddEntries();
			}
			return changed;
		}

		public int? Add(AccountCore player, string scoreType, float score, DateTime? performTime = null, Dictionary<string, object> appData = null)
		{
			WebScore newEntry = new WebScore
			{
				playerId = player.PublicId,
				playerName = player.PublicName,
				scoreType = scoreType,
				score = score,
				performTime = performTime,
				appData = appData
			};
			return Add(newEntry);
		}

		public int? Add(string playerId, string playerName, string scoreType, float score, DateTime? performTime = null, Dictionary<string, object> appData = null)
		{
			WebScore newEntry = new WebScore
			{
				playerId = playerId,
				playerName = playerName,
				scoreType = scoreType,
				score = score,
				performTime = performTime,
				appData = appData
			};
			return Add(newEntry);
		}

		/// <summary>
		/// Returns the index where the entry landed, or null when it is rejected for a null id, for
		/// falling outside the window, because the same player already has an equal or better entry
		/// in ranking mode, or because it falls below a full list.
		/// </summary>
		public int? Add(WebScore newEntry)
		{
			if (newEntry.playerId == null)
			{
				Debug.LogError(string.Concat("HighScoreList::Add - tried to add new entry ", newEntry, " with null playerId to list ", listName, "."));
				return null;
			}
			// Entries without performTime are checked against the current time, but their
			// performTime stays null.
			DateTime dateTime = DateTime.Now;
			DateTime? performTime = newEntry.performTime;
			if (performTime.HasValue)
			{
				dateTime = performTime.Value;
			}
			if (ScoresKeepStart.HasValue && dateTime < ScoresKeepStart.Value)
			{
				return null;
			}
			if (ScoresKeepEnd.HasValue && dateTime > ScoresKeepEnd.Value)
			{
				return null;
			}
			int? index = null;
			for (int i = 0; i < Entries.Count; i++)
			{
				WebScore webScore = Entries[i];
				// A tie is placed after existing equal scores, because only a strictly worse entry
				// stops the scan.
				if (_ordering == SortOrder.Descending)
				{
					if (webScore.score < newEntry.score)
					{
						index = i;
						break;
					}
					// Example in Descending ranking mode: with [100 A, 80 B], adding 90 B passes
					// 100 A and stops at index 1. The insert gives [100 A, 90 B, 80 B], and the
					// later 80 B is then removed.
					if (webScore.score >= newEntry.score && webScore.playerId.CompareTo(newEntry.playerId) == 0 && ListType == HighScoreListType.RankingList)
					{
						return null;
					}
				}
				else
				{
					if (webScore.score > newEntry.score)
					{
						index = i;
						break;
					}
					if (webScore.score <= newEntry.score && webScore.playerId.CompareTo(newEntry.playerId) == 0 && ListType == HighScoreListType.RankingList)
					{
						return null;
					}
				}
			}
			// No worse entry was found, so the new entry can only be appended, and only if the
			// list has room.
			if (!index.HasValue && (MaxEntries == 0 || Entries.Count < MaxEntries))
			{
				index = Entries.Count;
			}
			if (!index.HasValue)
			{
				return null;
			}
			Entries.Insert(index.Value, newEntry);
			// Later entries for the same player are now worse than the new one, so they are
			// removed.
			if (ListType == HighScoreListType.RankingList)
			{
				for (int j = index.Value + 1; j < Entries.Count; j++)
				{
					if (Entries[j].playerId.CompareTo(newEntry.playerId) == 0)
					{
						Entries.RemoveAt(j);
					}
				}
			}
			// Inserting into a full list pushes the last entry past the cap.
			if (MaxEntries > 0 && Entries.Count > MaxEntries)
			{
				Entries.RemoveRange(MaxEntries, Entries.Count - MaxEntries);
			}
			return index;
		}

		/// <summary>
		/// Walks the list in rank order. It answers from the player's own entry if that comes
		/// first; otherwise it answers true once it reaches an entry worse than score. If neither
		/// happens, it is true only if the list has room.
		/// </summary>
		public bool IsPlayersBestScore(string playerId, float score)
		{
			foreach (WebScore entry in Entries)
			{
				if (entry.playerId.CompareTo(playerId) == 0)
				{
					if (_ordering == SortOrder.Descending)
					{
						if (entry.score > score)
						{
							return false;
						}
						if (entry.score <= score)
						{
							return true;
						}
					}
					else
					{
						if (entry.score < score)
						{
							return false;
						}
						if (entry.score >= score)
						{
							return true;
						}
					}
				}
				// An entry worse than score that comes before any entry of this player means score
				// would rank above that player's existing scores.
				if (_ordering == SortOrder.Descending)
				{
					if (entry.score < score)
					{
						return true;
					}
				}
				else if (entry.score > score)
				{
					return true;
				}
			}
			if (MaxEntries == 0 || Entries.Count < MaxEntries)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses the same placement rule as Add but ignores the window and ranking mode; returns
		/// null when the score would fall below a full list.
		/// </summary>
		public int? GetWouldBeIndex(float score)
		{
			int index = 0;
			for (index = 0; index < Entries.Count; index++)
			{
				if (_ordering == SortOrder.Descending)
				{
					if (Entries[index].score < score)
					{
						return index;
					}
				}
				else if (Entries[index].score > score)
				{
					return index;
				}
			}
			if (MaxEntries > 0 && Entries.Count >= MaxEntries)
			{
				return null;
			}
			return index;
		}

		/// <summary>
		/// Returns the last entry strictly better than score, which is the one just ahead of it;
		/// for Descending [100, 90, 80] and 85 this gives 90, and null when nothing is better.
		/// </summary>
		public WebScore GetNextBetter(float score)
		{
			WebScore result = null;
			foreach (WebScore entry in Entries)
			{
				if (_ordering == SortOrder.Descending)
				{
					if (entry.score <= score)
					{
						break;
					}
				}
				else if (entry.score >= score)
				{
					break;
				}
				result = entry;
			}
			return result;
		}

		public bool HasMatchingScore(string playerId, float score)
		{
			foreach (WebScore entry in Entries)
			{
				if (entry.playerId.CompareTo(playerId) == 0 && entry.score == score)
				{
					return true;
				}
			}
			return false;
		}

		public override string ToString()
		{
			return "[HighScoreList " + listName + " Ordering=" + Ordering + " ListType=" + ListType + ((MaxEntries == 0) ? string.Empty : (" MaxEntries=" + MaxEntries)) + (ScoresKeepStart.HasValue ? (" ScoresKeepStart=" + ScoresKeepStart) : string.Empty) + (ScoresKeepEnd.HasValue ? (" ScoresKeepEnd=" + ScoresKeepEnd) : string.Empty) + " Count=" + Count + "]";
		}
	}
}
