/*
 * Player account data built on WebAccount. Battle counters live in plain fields, while country,
 * diamonds, energy, purchase value, unlocked weapons and merits live in the account's public data
 * under short keys. Diamonds and purchase value are also copied into AntiRenletecInt fields, and
 * the Safe getters return the public value only when it matches that copy. CombineServerState
 * merges the local and server states three ways against the last synced state, using GetProgress
 * to isolate each side's diamond and weapon gains and adding both onto the base. Setting
 * UnlockedWeapons on the current player also rebuilds the player team's weapon list.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System;
using System.Linq;
using FullSerializer;
using ElriNex;
using UnityEngine;

public class OurPlayerInfo : WebAccount {
	public int kills; //kills during game since user install
	public int deaths;  
	public int teamDeaths;  
	public int battlesTotal;  
	public int battlesWon;  
	public int battlesLost;
	public int TeamKills { get; set; } //team kills during game since user install
	public AntiRenletecInt UnsentTeamKills { get; set; }

	//stats during game session
	[NonSerialized] public int sessionKills;
	[NonSerialized] public int sessionDeaths;
	[NonSerialized] public int sessionTeamKills;
	[NonSerialized] public int sessionTeamDeaths;
	[NonSerialized] public int sessionBattlesTotal;
	[NonSerialized] public int sessionBattlesWon;
	[NonSerialized] public int sessionBattlesLost;

	
	/// <summary>
	/// fsProperty makes FullSerializer write these private copies, so they persist next to the
	/// public data they are checked against.
	/// </summary>
	[fsProperty] private AntiRenletecInt _safeDiamonds;
	[fsProperty] private AntiRenletecInt _safePurchaseValue;
	public AntiRenletecInt UsedEnergy {
		get;
		set;
	}
	public AntiRenletecInt EarnedEnergy {
		get;
		set;
	}
	public AntiRenletecInt EarnedScore {
		get;
		set;
	}

	public AntiRenletecInt Gold {
		get;
		set;
	}

	public AntiRenletecInt QMSoldiers {
		get;
		set;
	}
	
	public AntiRenletecInt QMEnemies {
		get;
		set;
	}


	public string CountryCode
	{
		get {
			object countryCode = PubDataGet("country"); 
			return countryCode == null ? null : (string)countryCode;
		}
		set {
			PubDataSet("country", value);
		}
	}
	
	public int Diamonds {
		get {
			var v = PubDataGetInt("dms");
			return (v == null ? 0 : (int)v);
		}
		set {
			PubDataSet("dms", value);
			// Writing both stores keeps SafeDiamonds equal to Diamonds after every assignment made
			// through this setter.
			SafeDiamonds = value;
		}
	}
	public int QMNumber {
		get {
			var v = PubDataGetInt("qmn");
			return (v == null ? 0 : (int)v);
		}
		set {
			PubDataSet("qmn", value);
		}
	}
	public int SafeDiamonds {
		get {
			int? pubDataValue = PubDataGetInt("dms");
			AntiRenletecInt safeValue = _safeDiamonds;
			// The result is 0 when either store is missing, when the two disagree, or when reading
			// the copy throws. For example, public 50 with copy 50 gives 50, but public 60 with
			// copy 50 gives 0.
			if (pubDataValue == null || safeValue == null) return 0;
			try {
				if (pubDataValue == safeValue.ReadValue()) {
					return pubDataValue.GetValueOrDefault();
				}
			}
			catch (RenletecException) {
			}
			return 0;
		}
		set { _safeDiamonds = value; }
	}

	public int SafePurchaseValue {
		get {
			int? pubDataValue = PubDataGetInt("pv");
			AntiRenletecInt safeValue = _safePurchaseValue;
			if (pubDataValue == null || safeValue == null) return 0;
			try {
				if (pubDataValue == safeValue.ReadValue()) {
					return pubDataValue.GetValueOrDefault();
				}
			}
			catch (RenletecException) {
			}
			return 0;
		}
		set { _safePurchaseValue = value; }
	}
	public float Energy {
		get {
			var value = PubDataGetFloat("e");
			return (value == null ? 0 : (float)value);
		}
		set {
			PubDataSet("e", value);
		}
	}

	public int PurchaseValue {
		get {
			var value = PubDataGetInt("pv");
			return (value == null ? 0 : (int)value);
		}
		set {
			PubDataSet("pv", value);
			SafePurchaseValue = value;
		}
	}
	public bool HasPurchases {
		// This is true only when the checked purchase value lies between 13371 and 14842
		// inclusive; a mismatch between the stores reads as 0 and so gives false.
		get { return SafePurchaseValue >= 13371 && SafePurchaseValue <= 14842; }
	}

	public int[] UnlockedWeapons {
		get {
			return PubDataGetArray<int>("uw");
		}
		set {
			if (value == null) {
				PubDataDel("uw");
			} else {
				// The ids are boxed into a List<object> before storing, and a null array deletes
				// the key instead.
				List<object> data = new List<object>();
				for (int i = 0; i < value.Length; i++) {
					data.Add(value[i]);
				}
				PubDataSet("uw", data);
			}
			//this is need to properly update playertem weapons
			if (Dir.cm != null && Dir.cm.playersTeam != null && this == Dir.Player) {
				Dir.cm.playersTeam.weapons.Clear();
				if (value != null) {
					for (int i = 0; i < value.Length; i++) {
						if (Dir.gm.GetWeapon(value[i]) != null) {
							Dir.cm.playersTeam.weapons.Add(Dir.gm.GetWeapon(value[i]));
						}
					}
				}
			}
		}
	}
	
	public int[] Merits {
		get {
			return PubDataGetArray<int>("mts");
		}
		set {
			PubDataSet("mts", value);
		}
	}

	//constructors
	public OurPlayerInfo() {
		// Every new player gets the first three entries of Dir.gm.allWeapons and 10000 gold, so
		// Dir.gm must already hold at least three weapons.
		SetStartState();
	}

	public OurPlayerInfo(OurPlayerInfo o) : base(o) {
		CopyLocalStats(o);
		// Reassigning through the setters rebuilds the guarded copies from the public data that
		// the base constructor copied, so the Safe getters match in the new object.
		Diamonds = Diamonds;
		PurchaseValue = PurchaseValue;
	}

	public OurPlayerInfo(WebAccount wa) : base(wa) {
		Diamonds = Diamonds;
		PurchaseValue = PurchaseValue;
	}

	public OurPlayerInfo(AccountCore ac) : base(ac) {
		Diamonds = Diamonds;
		PurchaseValue = PurchaseValue;
	}


	//Functions
	/// <summary>
	/// Sets the state which every new player has. 
	/// </summary>
	private void SetStartState() {
		UnlockedWeapons = new int[] {
			Dir.gm.allWeapons[0].weaponId,
			Dir.gm.allWeapons[1].weaponId,
			Dir.gm.allWeapons[2].weaponId
		};

		Gold = 10000;
	}

	public void CopyLocalStats(OurPlayerInfo o) {
		kills = o.kills;
		deaths = o.deaths;
		teamDeaths = o.teamDeaths;
		battlesTotal = o.battlesTotal;
		battlesWon = o.battlesWon;
		battlesLost = o.battlesLost;
		TeamKills = o.TeamKills;
		// A RenletecException here is ignored, so the session counters below are still copied.
		try { UnsentTeamKills = o.UnsentTeamKills; } catch (RenletecException) { }

		sessionKills = o.sessionKills;
		sessionDeaths = o.sessionDeaths;
		sessionTeamKills = o.sessionTeamKills;
		sessionTeamDeaths = o.sessionTeamDeaths;
		sessionBattlesTotal = o.sessionBattlesTotal;
		sessionBattlesWon = o.sessionBattlesWon;
		sessionBattlesLost = o.sessionBattlesLost;
	}
	
	public override bool CombineServerState(AccountCore serverState) {
		// The snapshots are taken first because SetState below overwrites this object's values.
		OurPlayerInfo localState = new OurPlayerInfo(this);
		OurPlayerInfo peerState = new OurPlayerInfo(serverState);

		OurPlayerInfo originalState = null;
		if (lastSyncState != null) originalState = new OurPlayerInfo(lastSyncState);
		OurPlayerInfo peerProgress = null;
		OurPlayerInfo localProgress = null;

		//localState = l, peerState = p, originalState = o

		//l == o
		//l != o; l == p  => l/p
		//l != o; l != p  => l + p

		OurPlayerInfo os = originalState;
		if (os == null) {
			// With no earlier sync, the base is a fresh player: the starting weapons, 0 diamonds,
			// the same PublicId and CountryCode "US".
			os = new OurPlayerInfo{PublicId = PublicId};
			os.CountryCode = "US";
		}
		// For example, with base 100 diamonds, local 130 and server 90, the local progress is +30
		// and the server progress is -10, and the merged total becomes 100 + 30 - 10 = 120.
		peerProgress = peerState.GetProgress(os); //changes from p to o
		localProgress = localState.GetProgress(os); //changes from l to o
		SetState(os); //reset all values from peer and local

		if (string.IsNullOrEmpty(PublicId))
			PublicId = peerState.PublicId;
		else if (PublicId != peerState.PublicId)
		{
			Debug.LogError ("OurPlayerInfo::CombineServerState - local player's id " + PublicId + 
			                " does not equal id " + peerState.PublicId + " from server!! Using the one from server.");
			PublicId = peerState.PublicId;
		}

		// For the name and the country, a local change beats a server change, and if neither side
		// changed the base value stays.
		if (localState.PublicName != os.PublicName)
			PublicName = localState.PublicName;
		else if (peerState.PublicName != os.PublicName)
			PublicName = peerState.PublicName;

		if (localState.CountryCode != os.CountryCode) CountryCode = localState.CountryCode;
		else if(peerState.CountryCode != os.CountryCode) CountryCode = peerState.CountryCode;

		// The local credentials are kept; if there are none, a randomized secret-key credential is
		// added.
		if (localState.effectiveCredentials != null) effectiveCredentials = localState.effectiveCredentials;
		else AddAddqCredential(SecretKeyCredential.Randomized);

		// For email and each linked platform id, a disagreement takes the server value and removes
		// the matching effective credential.
		if (localState.email == peerState.email) email = localState.email;
		else {
			email = peerState.email;
			if (EffectiveEmailCredential != null) RemoveEffectiveCredential(EffectiveEmailCredential);
		}

		//fb
		if (localState.fbId == peerState.fbId) {
			fbId = localState.fbId;
			FacebookFriends = localState.FacebookFriends;
		}
		else {
			fbId = peerState.fbId;
			FacebookFriends = peerState.FacebookFriends;
			if (EffectiveFBCredential != null) RemoveEffectiveCredential(EffectiveFBCredential);
		}

		//gc
		if (localState.gcId == peerState.gcId) {
			gcId = localState.gcId;
			GameCenterFriends = localState.GameCenterFriends;
		}
		else {
			gcId = peerState.gcId;
			GameCenterFriends = peerState.GameCenterFriends;
			if (EffectiveGCCredential != null) RemoveEffectiveCredential(EffectiveGCCredential);
		}

		//gpg
		if (localState.gpgId == peerState.gpgId) {
			gpgId = localState.gpgId;
		}
		else {
			gpgId = peerState.gpgId;
			if (EffectiveGPGCredential != null) RemoveEffectiveCredential(EffectiveGPGCredential);
		}
		
		//spare changes
		Energy = localState.Energy;
		Diamonds += localProgress.Diamonds;
		Diamonds += peerProgress.Diamonds;

		//merge weapons(do not care about time)
		List<int> weapons = new List<int>();
		// The result is the union of the base weapons with both sides' gains. Because the base
		// list is always added back, a weapon removed on either side returns.
		weapons.AddRange(os.UnlockedWeapons, true); //I do not want dublicates
		weapons.AddRange(localProgress.UnlockedWeapons, true); 
		weapons.AddRange(peerProgress.UnlockedWeapons, true); 
		UnlockedWeapons = weapons.AsArray();

		//track state
		ServerUpdateTime = peerState.ServerUpdateTime;
		// The server snapshot becomes the base for the next merge.
		lastSyncState = peerState;

		return true;
	}

	/// <summary>
	/// Creates a smaller PlayerState contains 
	/// only the stuff that the current player
	/// has gained since startState from startState
	/// </summary>
	/// <returns>The progress.</returns>
	/// <param name="startState">Start state.</param>
	public OurPlayerInfo GetProgress(OurPlayerInfo startState = null) {
		// The default start is a new player, which already owns the three starting weapons, so
		// those never count as progress.
		if (startState == null) startState = new OurPlayerInfo();

		OurPlayerInfo progress = new OurPlayerInfo();
		progress.CopyIds(this);
		//gold
		progress.Diamonds = Diamonds - startState.Diamonds;
		//weapons
		List<int> weapons = new List<int>(UnlockedWeapons);
		// The progress holds the weapons present now but absent from the start; its diamonds are
		// the difference and may be negative.
		progress.UnlockedWeapons = weapons.RemoveAll(startState.UnlockedWeapons).AsArray();

		return progress;
	}

	/// <summary>
	/// Adds the given progress to current state
	/// </summary>
	/// <param name="progress">Progress.</param>
	public void AddProgress(OurPlayerInfo progress) {
		//gold
		Diamonds += progress.Diamonds;
		
		//weapons
		List<int> weapons = new List<int>();
		weapons.AddRange(UnlockedWeapons, true); //I do not want dublicates
		weapons.AddRange(progress.UnlockedWeapons, true);
		UnlockedWeapons = weapons.AsArray();
	}

	public void AddMerit(int meritId) {
		// Each access to Merits reads the public data again. An id that is already present returns
		// early; otherwise the array grows by one with the id at the end.
		if (Merits != null && Merits.Contains(meritId)) return;
		int[] merits = new int[1 + (Merits == null ? 0 : Merits.Length)];
		if (Merits != null && Merits.Length > 0)
			Array.Copy(Merits, merits, Merits.Length);
		merits[merits.Length - 1] = meritId;
		Merits = merits;
	}

	public void AddUnlockedWeapon(int weaponId) {
		// The same append-if-absent pattern applies here, and assigning the result also refreshes
		// the team's weapons through the setter.
		if (UnlockedWeapons != null && UnlockedWeapons.Contains(weaponId)) return;
		int[] unlockedWeapons = new int[1 + (UnlockedWeapons == null ? 0 : UnlockedWeapons.Length)];
		if (UnlockedWeapons != null && UnlockedWeapons.Length > 0)
			Array.Copy(UnlockedWeapons, unlockedWeapons, UnlockedWeapons.Length);
		unlockedWeapons[unlockedWeapons.Length - 1] = weaponId;
		UnlockedWeapons = unlockedWeapons;
	}

	public override string ToString() {
		// CountryCode and UnsentTeamKills are left out of the text when they are empty or null.
		return "[OurPlayerInfo: " +
			base.ToString() +
			(string.IsNullOrEmpty(CountryCode) ? string.Empty : " CountryCode=" + CountryCode) +
			" Diamonds=" + Diamonds +
			" UnlockedWeapons=" + Strings.Join<int>(",", UnlockedWeapons) +
			(UnsentTeamKills == null ? string.Empty: " UnsentTeamKills=" + UnsentTeamKills) +
			"]";
	}
}
