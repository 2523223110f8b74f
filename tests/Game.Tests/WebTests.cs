/*
 * Runs the game's account and score clients against a local GameServer.Server in each test. The
 * constructor builds a GameManager with three weapons, an AccountManager whose callbacks record
 * the outcome in loggedIn, failed and obsolete, and services configured from the data file to
 * point at this server. The helpers start a request and then advance engine time with
 * EnginePlayer.Run so that the response and its callbacks land before the asserts. Tests then read
 * the server's accounts and scores directly and compare them with the player objects. Dispose
 * stops the server and resets the engine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using ElriNex;
using UnityEngine;
using Xunit;

// Accounts and scores through the game's AccountManager, WebAccounts, WebScores and HighscoresManager, made from prefabs
// with the fields of Resources/GameData.json as GameManager.StartRoutine makes them, against the server stand-in.
public class WebTests : IDisposable
{
    /// <summary>
    /// Its Url is substituted into each service's fields, and its accounts, scores and minVersion
    /// are read or set directly by the tests.
    /// </summary>
    readonly GameServer.Server server = new GameServer.Server();
    readonly GameManager gm;
    readonly AccountManager am;
    readonly WebAccounts wa;
    readonly WebScores ws;
    /// <summary>
    /// These three are set only by the AccountManager callbacks. LogIn clears loggedIn and failed
    /// before each attempt, but obsolete is never cleared once set.
    /// </summary>
    WebAccount loggedIn;
    AccountRequest failed;
    bool obsolete;

    public WebTests()
    {
        // Resetting here and again in Dispose brackets each test, so that engine objects from one
        // test don't carry into the next.
        EnginePlayer.Reset();
        EnginePlayer.PrefsFile = null;
        server.Start(0);
        gm = new GameObject("GameManager").AddComponent<GameManager>();
        gm.allWeapons = new List<Weapon>();
        for (int i = 1; i <= 3; i++)
        {
            Weapon w = EnginePlayer.NewPrefab("Weapon " + i).AddComponent<Weapon>();
            w.weaponId = i;
            gm.allWeapons.Add(w);
        }
        // The test works on the instantiated copy, not on the prefab.
        am = UnityEngine.Object.Instantiate(EnginePlayer.NewPrefab("Account Manager").AddComponent<AccountManager>());
        am.LoginCallbacks += p => loggedIn = p;
        am.LoginFailedCallbacks += r => failed = r;
        am.ObsoleteClientCallbacks += () => obsolete = true;
        wa = Service<WebAccounts>("Web Accounts");
        // Both clients send gm.GameVersion, which the minVersion check in
        // ServerRefusalsTakeTheClientsErrorPaths compares against.
        wa.appVersion = gm.GameVersion;
        ws = Service<WebScores>("Web Scores");
        ws.appVersion = gm.GameVersion;
        Dir.hsm = Service<HighscoresManager>("Highscores Manager");
        // Lets the new components run one frame before any test makes a request.
        EnginePlayer.Frame();
    }

    public void Dispose()
    {
        server.Stop();
        Dir.Player = null;
        EnginePlayer.Reset();
    }

    // The prefab of the data file, its string fields set as the start sets them ("{server}" is the server setting).
    T Service<T>(string prefab) where T : Component
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "GameData.json");
        // Takes the entry under the prefab's components whose type equals T's full name. First
        // throws if no entry matches.
        JsonElement spec = JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("prefabs").GetProperty(prefab)
            .GetProperty("components").EnumerateArray().First(c => c.GetProperty("type").GetString() == typeof(T).FullName);
        T component = EnginePlayer.NewPrefab(prefab).AddComponent<T>();
        foreach (JsonProperty p in spec.EnumerateObject())
        {
            if (p.Name != "type") typeof(T).GetField(p.Name).SetValue(component, p.Value.GetString().Replace("{server}", server.Url.TrimEnd('/')));
        }
        return UnityEngine.Object.Instantiate(component);
    }

    OurPlayerInfo Register()
    {
        OurPlayerInfo player = gm.GetNewPlayer();
        am.RegisterAccount(player);
        // One second of engine time lets the registration request finish. Assert.Same then proves
        // that the login callback received this very object.
        EnginePlayer.Run(1f);
        Assert.Same(player, loggedIn);
        return player;
    }

    // A copy of the player as the next start restores it (data, update time, credentials; no session) logs in.
    OurPlayerInfo LogIn(OurPlayerInfo saved, Credential cred)
    {
        // The session is dropped so that the login has to create a new one, and the outcome fields
        // are cleared so that an earlier result can't satisfy the asserts.
        OurPlayerInfo player = new OurPlayerInfo(saved) { session = null };
        loggedIn = null;
        failed = null;
        am.LoginPlayer(player, cred);
        EnginePlayer.Run(1f);
        return player;
    }

    void Sync(WebAccount player)
    {
        am.SyncUpdatesToServer(player);
        // Two seconds, so that the stale-copy merge and its resend finish before the caller
        // asserts.
        EnginePlayer.Run(2f);
    }

    void SendTeamKills(OurPlayerInfo player, int kills)
    {
        // HandleResult takes no player, so Dir.Player is set before it is called.
        Dir.Player = player;
        player.UnsentTeamKills = kills;
        Dir.hsm.HandleResult();
        EnginePlayer.Run(1f);
    }

    [Fact]
    public void GuestIsRegisteredAndLogsInAgainWithItsCredential()
    {
        OurPlayerInfo guest = Register();
        Assert.StartsWith("Guest ", guest.PublicName);
        GameServer.Server.Account stored = server.accounts[guest.PublicId];
        Assert.Equal(guest.PublicName, stored.name);
        Assert.Equal(guest.CountryCode, (string)stored.pubData["country"]);

        OurPlayerInfo saved = LogIn(guest, guest.effectiveCredentials[0]);
        Assert.Same(saved, loggedIn);
        Assert.Equal(guest.PublicId, saved.ActiveSession.AccountId);
        // Logging in again gives the same account but a new session id.
        Assert.NotEqual(guest.ActiveSession.SessionId, saved.ActiveSession.SessionId);
    }

    // A copy whose update time is stale gets the server's account back, merges it and sends its own change again.
    [Fact]
    public void StaleCopyMergesTheServerStateAndRetries()
    {
        OurPlayerInfo player = Register();
        OurPlayerInfo other = new OurPlayerInfo(player); // the same account on another device
        other.Diamonds = 500;
        // Syncing the other copy first moves the server's update time ahead, which makes player's
        // later sync stale.
        Sync(other);
        player.PublicName = "Hero";
        Sync(player);
        GameServer.Server.Account stored = server.accounts[player.PublicId];
        Assert.Equal("Hero", stored.name);
        // The merged result keeps both changes: "Hero" from player and 500 diamonds from the other
        // copy.
        Assert.Equal("500", stored.pubData["dms"].ToString());
        Assert.Equal(500, player.Diamonds);
        Assert.False(player.HasChangesToServer());
    }

    // A credential move queued while the credentials request is on its way waits for the next sync.
    [Fact]
    public void CredentialMoveQueuedDuringASyncGoesWithTheNext()
    {
        OurPlayerInfo other = Register();
        OurPlayerInfo player = Register();
        bool updated = false;
        am.PlayerUpdatedCallbacks += p => updated = true;
        player.AddAddqCredential(SecretKeyCredential.Randomized);
        am.SyncUpdatesToServer(player);
        // The move is queued after the sync request has started, so that request doesn't carry it
        // and it stays pending after the request completes.
        player.AddMvqAuthMethod(other, AuthMethod.SecretKey);
        EnginePlayer.Run(2f);
        Assert.True(updated);
        Assert.NotNull(player.mvqAuthMethods);
        Sync(player);
        Assert.Null(player.mvqAuthMethods);
    }

    // Scores go to the server and come back with dot decimals, whatever the device's culture.
    [Fact]
    public void FractionalScoresKeepTheirValueOnADecimalCommaDevice()
    {
        OurPlayerInfo player = Register();
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so a culture-dependent format would have sent "1,5".
        // The finally block restores the culture for the tests that follow.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            ws.AddScore(player.ActiveSession.SessionId, new WebScore(player, "time", 1.5f), r => { });
            EnginePlayer.Run(1f);
            Assert.Equal("1.5", server.scores.Single().text);
            ScoresFetchRequest fetched = null;
            ws.GetScores(new List<WebScoresFilter> { new WebScoresFilter() }, r => fetched = r);
            EnginePlayer.Run(1f);
            Assert.Equal(1.5f, fetched.Scores.Single().score);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ServerRefusalsTakeTheClientsErrorPaths()
    {
        OurPlayerInfo player = Register();
        Credential cred = player.effectiveCredentials[0];

        // With a wrong scores key, the 7 kills stay unsent and the server stores no score.
        ws.appKey = "wrong";
        SendTeamKills(player, 7);
        Assert.Equal(7, player.UnsentTeamKills.ReadValue());
        Assert.Empty(server.scores);

        string key = wa.appKey;
        wa.appKey = "wrong";
        Assert.Null(LogIn(player, cred).ActiveSession);
        Assert.Equal(WebApiRequest.ServerErrorCode.AccessDenied, failed.ServerError);
        // Restoring the key lets the next login get past the key check and fail on the secret
        // instead.
        wa.appKey = key;

        Assert.Null(LogIn(player, new SecretKeyCredential(cred.Id, "nope")).ActiveSession);
        Assert.Equal(WebApiRequest.ServerErrorCode.InvalidCredentials, failed.ServerError);

        // A minimum version above the client's own makes the server reject the login as obsolete.
        // Only ObsoleteClientCallbacks fires, and loggedIn stays null.
        server.minVersion = "1.7";
        LogIn(player, cred);
        Assert.True(obsolete);
        Assert.Null(loggedIn);
    }
}
