/*
 * After each result, the player's stored unsent team kills go to the score server as one score.
 * While that request runs, sendingPlayer and sendingKills hold it and block a second send. Whether
 * or not a send happens, both tops are fetched again. Each fetch callback replaces its list only
 * when the fetch succeeded. The lists are created empty in Awake, so they exist before Start makes
 * the first fetch.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ElriNex;

// Sends the player's team kills to the scores server after each battle, and keeps the all-time and weekly
// team kill tops that the server sums from them.
public class HighscoresManager : MonoBehaviour
{
    const string TeamKillsScoreType = "teamkills";
    const int TopSize = 100;

    public HighScoreList AlltimeTeamKillsTop { get; private set; }
    public HighScoreList WeeklyTeamKillsTop { get; private set; }

    private OurPlayerInfo sendingPlayer;
    /// <summary>
    /// Only the amount actually sent, so kills earned while the request is in flight stay unsent
    /// afterwards.
    /// </summary>
    private int sendingKills;

    void Awake()
    {
        AlltimeTeamKillsTop = new HighScoreList("AlltimeTeamKills", HighScoreListType.RankingList, TopSize);
        WeeklyTeamKillsTop = new HighScoreList("WeeklyTeamKills", HighScoreListType.RankingList, TopSize);
    }

    void Start()
    {
        FetchTops();
    }

    // Sends the player's unsent team kills as one score; they stay unsent until the server has them.
    public void HandleResult()
    {
        OurPlayerInfo player = Dir.Player;
        int kills = 0;
        try
        {
            kills = player.UnsentTeamKills == null ? 0 : player.UnsentTeamKills.ReadValue();
        }
        catch (RenletecException)
        {
            Debug.LogError("HighscoresManager::HandleResult - unsent team kills of " + player + " were tampered with, dropping them.");
            player.UnsentTeamKills = 0;
        }
        if (kills <= 0 || sendingPlayer != null || player.ActiveSession == null)
        {
            FetchTops();
            return;
        }
        sendingPlayer = player;
        sendingKills = kills;
        WebScore score = new WebScore(player, TeamKillsScoreType, kills, DateTime.Now);
        if (WebScores.Instance.AddScore(player.ActiveSession.SessionId, score, OnTeamKillsWritten) == null)
            sendingPlayer = null;
    }

    private void OnTeamKillsWritten(ScoresWriteRequest request)
    {
        if (request.Result == WebApiRequest.RequestResult.Ok)
        {
            try
            {
                // Example: 5 were sent and the count grew to 7 meanwhile, so 2 stay unsent.
                sendingPlayer.UnsentTeamKills = sendingPlayer.UnsentTeamKills.ReadValue() - sendingKills;
            }
            catch (RenletecException)
            {
                sendingPlayer.UnsentTeamKills = 0;
            }
        }
        else
        {
            Debug.LogError("HighscoresManager::OnTeamKillsWritten - sending " + sendingKills + " team kills failed with " + request.Result + " " + request.ServerError + ", keeping them for the next result.");
        }
        // Cleared on success and failure alike; otherwise no later result could send.
        sendingPlayer = null;
        FetchTops();
    }

    // The weekly top counts the scores since Monday 00:00 UTC, the time in which the server keeps them.
    private void FetchTops()
    {
        DateTime now = DateTime.UtcNow;
        FetchTop(null, OnAlltimeFetched);
        // DayOfWeek counts Sunday as 0, so (day + 6) % 7 is the number of days since Monday:
        // Wednesday gives 2, Sunday 6 and Monday 0.
        FetchTop(now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7)), OnWeeklyFetched);
    }

    private void FetchTop(DateTime? since, WebScores.FetchCallback callback)
    {
        WebScoresFilter filter = new WebScoresFilter();
        filter.AddScoreTypeConstraint(TeamKillsScoreType);
        filter.topScores = true;
        filter.orderby = WebScoresFilter.OrderbyField.Score;
        filter.ordering = WebScoresFilter.Ordering.Descending;
        filter.limit = TopSize;
        filter.minPTime = since;
        // Both tops use this same request; only the minPTime start differs, and it is null for the
        // all-time top.
        WebScores.Instance.GetScores(new List<WebScoresFilter> { filter }, callback);
    }

    private void OnAlltimeFetched(ScoresFetchRequest request)
    {
        AlltimeTeamKillsTop = ToList(request, AlltimeTeamKillsTop);
    }

    private void OnWeeklyFetched(ScoresFetchRequest request)
    {
        WeeklyTeamKillsTop = ToList(request, WeeklyTeamKillsTop);
    }

    // The fetched scores in a new list, or the old list if the fetch failed.
    private HighScoreList ToList(ScoresFetchRequest request, HighScoreList old)
    {
        if (request.Result != WebApiRequest.RequestResult.Ok)
        {
            Debug.LogError("HighscoresManager::ToList - fetching " + old.listName + " failed with " + request.Result + " " + request.ServerError);
            return old;
        }
        // Built fresh with the old list's name, type and size, so a success replaces the whole
        // list, and a null score set gives an empty one.
        HighScoreList list = new HighScoreList(old.listName, old.ListType, old.MaxEntries);
        if (request.Scores != null)
        {
            foreach (WebScore score in request.Scores)
            {
                list.Add(score);
            }
        }
        return list;
    }
}
