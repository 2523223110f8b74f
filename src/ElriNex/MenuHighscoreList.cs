/*
 * Each call to SetHighscoreList destroys the rows made by the call before and builds new ones: up
 * to maxRows top entries, then one extra row for the current player's best rank when that rank is
 * below them. The rows split this RectTransform's height into equal bands, and the band count is
 * fixed before any row is added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElriNex.UI
{
	// Shows a HighScoreList as stacked text rows (one rowPrefab instance per entry); the player's rows are highlighted.
	public class MenuHighscoreList : MonoBehaviour
	{
		public Text rowPrefab;
		public int maxRows = 10;
		public Color rowColor = Color.white;
		public Color highlightColor = new Color(1f, 0.8f, 0f, 1f);

		private List<Text> rows = new List<Text>();

		public void SetHighscoreList(HighScoreList list, int newIndex, string newPlayerName)
		{
			foreach (Text row in rows)
			{
				Destroy(row.gameObject);
			}
			rows.Clear();

			if (list == null)
			{
				return;
			}

			string playerId = Dir.Player == null ? null : Dir.Player.PublicId;
			// GetBestRank gives a zero-based index, which is shown as index + 1; with no player id
			// there is no extra row and no highlight by id.
			int? playerRank = string.IsNullOrEmpty(playerId) ? null : list.GetBestRank(playerId);
			int shownRows = Mathf.Min(list.Count, maxRows);
			bool playerRowBelow = playerRank.HasValue && playerRank.Value >= shownRows;
			// Example: 25 entries, maxRows 10 and best rank index 14 give shownRows 10, a player
			// row below, 11 slots, and an extra row that starts "15. ".
			int slots = shownRows + (playerRowBelow ? 1 : 0);

			for (int i = 0; i < shownRows; i++)
			{
				bool isNew = !string.IsNullOrEmpty(newPlayerName) && i == newIndex;
				string name = isNew ? newPlayerName : list.GetName(i);
				bool highlight = isNew || (!string.IsNullOrEmpty(playerId) && list.GetPlayerId(i) == playerId);
				AddRow(i, name, list.GetScore(i), highlight, slots);
			}
			if (playerRowBelow)
			{
				AddRow(playerRank.Value, list.GetName(playerRank.Value), list.GetScore(playerRank.Value), true, slots);
			}
		}

		private void AddRow(int index, string playerName, float? score, bool highlight, int slots)
		{
			Text row = (Text)Instantiate(rowPrefab);
			row.text = (index + 1) + ". " + playerName + "   " + (score.HasValue ? score.Value.ToString("F0") : "-");
			row.color = highlight ? highlightColor : rowColor;

			RectTransform rowRT = row.GetComponent<RectTransform>();
			rowRT.SetParent(GetComponent<RectTransform>());
			// Row k spans from 1 - (k+1)/slots up to 1 - k/slots of the height, going down from
			// the top; with 4 slots the second row covers 0.5 to 0.75.
			rowRT.anchorMax = new Vector2(1f, 1f - rows.Count * (1f / slots));
			rowRT.anchorMin = new Vector2(0f, 1f - (rows.Count + 1) * (1f / slots));
			rowRT.offsetMax = Vector2.zero;
			rowRT.offsetMin = Vector2.zero;
			rowRT.localScale = Vector3.one;
			row.gameObject.SetActive(true);
			rows.Add(row);
		}
	}
}
