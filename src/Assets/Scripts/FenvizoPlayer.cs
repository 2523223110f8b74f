/*
 * Holds a player's all-time and per-session counts of kills, deaths, team kills, team deaths and
 * battles total, won and lost, plus a list of merits that AddMerit appends to.
 */
using UnityEngine;
using System.Collections.Generic;

public class FenvizoPlayer : MonoBehaviour
{
    public int kills = 0;
    public int deaths = 0;
    public int teamKills = 0;
    public int teamDeaths = 0;
    public int battlesTotal = 0;
    public int battlesWon = 0;
    public int battlesLost = 0;
    
    public int sessionKills = 0;
    public int sessionDeaths = 0;
    public int sessionTeamKills = 0;
    public int sessionTeamDeaths = 0;
    public int sessionBattlesTotal = 0;
    public int sessionBattlesWon = 0;
    public int sessionBattlesLost = 0;
    
	public List<PlayerMerit> merits;

	void Start()
	{
	}

	public void AddMerit(PlayerMerit merit)
	{
		merits.Add(merit);
	}
}
