/*
 * Checks the helper classes directly, without running the game: HighScoreList ordering and ranks,
 * SerPack packing of players and credentials through MiniJSON, Crypt.sha1, the AntiRenletec value
 * wrappers and the Collections helpers. ThroughJson sends values through a serialize and
 * deserialize pass, so they come back in the parser's own types. AddToPart changes a wrapper's
 * private "c" field by reflection to test the tamper check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ElriNex;
using MiniJSON;
using Xunit;

// The rules under the jobs: high score lists, the player's packing, checksums, tamper-checked numbers, collections.
public class RulesTests
{
    /// <summary>
    /// The scores in list order.
    /// </summary>
    static float[] Scores(HighScoreList list) { return list.Entries.Select(e => e.score).ToArray(); }

    [Fact]
    public void HighScoreListKeepsOrderAndRanksPlayersInBothOrderings()
    {
        // Add returns the zero-based rank of the new entry, or null when the entry is refused. A
        // default list sorts in descending order and keeps more than one entry per player.
        HighScoreList list = new HighScoreList();
        Assert.Equal(0, list.Add("a", "Ann", "k", 10f));
        Assert.Equal(0, list.Add("b", "Bob", "k", 30f));
        Assert.Equal(1, list.Add("a", "Ann", "k", 20f));
        // A score equal to an existing one goes after it, so the second 10 takes rank 3.
        Assert.Equal(3, list.Add("c", "Cid", "k", 10f));
        // An entry without a player id is refused.
        Assert.Null(list.Add(null, "Nobody", "k", 99f));
        Assert.Equal(new[] { 30f, 20f, 10f, 10f }, Scores(list));
        Assert.Equal("c", list.GetPlayerId(3));
        Assert.Equal(20f, list.GetBestScore("a"));
        Assert.Equal(1, list.GetBestRank("a"));
        Assert.Null(list.GetBestScore("x"));
        Assert.Null(list.GetBestRank("x"));

        // Changing the ordering re-sorts the existing entries, and "best" then means the lowest
        // score.
        list.Ordering = HighScoreList.SortOrder.Ascending;
        Assert.Equal(new[] { 10f, 10f, 20f, 30f }, Scores(list));
        Assert.Equal(10f, list.GetBestScore("a"));
        Assert.Equal(3, list.GetBestRank("b"));
        // In ascending order, 15 goes after the two 10s, at rank 2.
        Assert.Equal(2, list.Add("d", "Dan", "k", 15f));
    }

    [Fact]
    public void HighScoreRankingListKeepsOnlyEachPlayersBest()
    {
        HighScoreList list = new HighScoreList("Top", HighScoreListType.RankingList, 3);
        list.Add("a", "Ann", "k", 10f);
        list.Add("b", "Bob", "k", 20f);
        list.Add("c", "Cid", "k", 30f);
        // A ranking list keeps one entry per player. A lower or equal score is refused, and a
        // better one replaces the old entry and moves it up.
        Assert.Null(list.Add("b", "Bob", "k", 5f));
        Assert.Null(list.Add("b", "Bob", "k", 20f));
        Assert.Equal(1, list.Add("a", "Ann", "k", 25f));
        Assert.Equal(new[] { "c", "a", "b" }, list.Entries.Select(e => e.playerId));
        Assert.Equal(25f, list.GetBestScore("a"));
        Assert.Equal(2, list.GetBestRank("b"));
        // Returns 1, and the entry at rank 2 then carries the new name.
        Assert.Equal(1, list.ChangePlayerIdentity("b", "b2", "Bea"));
        Assert.Equal("Bea", list.GetName(2));
    }

    [Fact]
    public void HighScoreListDropsOutBeyondMaxEntries()
    {
        HighScoreList list = new HighScoreList("Top", HighScoreListType.HighScoresList, 3);
        list.Add("a", "Ann", "k", 10f);
        list.Add("b", "Bob", "k", 20f);
        list.Add("c", "Cid", "k", 30f);
        // The list is full at 3, so a score below all of them is refused. Adding 25 then pushes 10
        // off the end.
        Assert.Null(list.Add("d", "Dan", "k", 5f));
        Assert.Equal(1, list.Add("e", "Eve", "k", 25f));
        Assert.Equal(new[] { 30f, 25f, 20f }, Scores(list));
        Assert.Null(list.GetBestRank("a"));
        // Lowering MaxEntries trims the list at once.
        list.MaxEntries = 2;
        Assert.Equal(new[] { 30f, 25f }, Scores(list));
    }

    static AccountCore NewPlayer()
    {
        // A local time and a non-ASCII name, to check that both survive packing.
        AccountCore p = new AccountCore("pid1", "J\u00f6rg", new DateTime(2016, 5, 1, 12, 30, 15, DateTimeKind.Local));
        p.email = "j@x.org";
        p.fbId = "fb1";
        p.gcId = "gc1";
        p.gpgId = "gpg1";
        p.PubDataSet("dms", 25);
        p.PubDataSet("uw", new List<object> { 1, 2, 3 });
        p.PrivDataSet("e", 7.5f);
        // lastSyncState carries its own name, so its round trip can be told apart.
        p.lastSyncState = new AccountCore("pid1", "Old");
        return p;
    }

    static Dictionary<string, object> ThroughJson(object packed)
    {
        return (Dictionary<string, object>)Json.Deserialize(Json.Serialize(packed));
    }

    [Fact]
    public void SerPackSavedPlayerAndCredentialsUnpackTheSame()
    {
        AccountCore p = NewPlayer();
        // Saved-player form: pack, turn into JSON text, parse, and unpack with false.
        string json = Json.Serialize(SerPack.PackPlayerInfo(p));
        AccountCore q = SerPack.UnpackPlayerInfo((Dictionary<string, object>)Json.Deserialize(json), false);
        Assert.Equal(new[] { "pid1", "J\u00f6rg", "j@x.org", "fb1", "gc1", "gpg1" }, new[] { q.PublicId, q.PublicName, q.email, q.fbId, q.gcId, q.gpgId });
        Assert.Equal(p.ServerUpdateTime, q.ServerUpdateTime);
        Assert.Equal(25, q.PubDataGetInt("dms"));
        Assert.Equal(new[] { 1, 2, 3 }, q.PubDataGetArray<int>("uw"));
        Assert.Equal(7.5f, q.PrivDataGetFloat("e"));
        Assert.Equal("Old", q.lastSyncState.PublicName);
        // Packing the unpacked player gives the same JSON text again, so the pack is stable.
        Assert.Equal(json, Json.Serialize(SerPack.PackPlayerInfo(q)));

        // Both credential kinds survive the round trip, along with the email verification flag.
        List<Credential> creds = SerPack.UnpackCredentials((List<object>)Json.Deserialize(Json.Serialize(SerPack.PackCredentials(
            new List<Credential> { new EmailCredential("j@x.org", "pw", true), new SecretKeyCredential("id", "key") }))));
        EmailCredential email = Assert.IsType<EmailCredential>(creds[0]);
        Assert.True(email.RequireVerification);
        Assert.Equal("pw", email.Key);
        Assert.IsType<SecretKeyCredential>(creds[1]);
        Assert.Equal("id:key", creds[1].Id + ":" + creds[1].Key);
    }

    [Fact]
    public void SerPackServerPlayerIsTheSyncedStateAndIncompleteOnesAreRefused()
    {
        // The server form has only these four keys, in this order.
        Dictionary<string, object> sent = SerPack.PackPlayerInfo(NewPlayer(), true);
        Assert.Equal(new[] { "publicId", "publicName", "pubData", "privData" }, sent.Keys);
        sent["updateTime"] = "2016-05-01 10:30:15";
        AccountCore q = SerPack.UnpackPlayerInfo(ThroughJson(sent), true);
        // The server's update time is read as UTC: 10:30:15 comes back as 10:30:15 after
        // ToUniversalTime.
        Assert.Equal(new DateTime(2016, 5, 1, 10, 30, 15), q.ServerUpdateTime.Value.ToUniversalTime());
        Assert.Equal(25, q.lastSyncState.PubDataGetInt("dms"));
        // The unpacked player takes the received data as its synced state, so it has nothing to
        // send back.
        Assert.False(q.HasChangesToServer());

        Dictionary<string, object> noId = new Dictionary<string, object> { { "publicName", "X" } };
        // With true, a record without an update time is refused, whether or not it has a name or
        // id; with false, the same records are accepted.
        Assert.Null(SerPack.UnpackPlayerInfo(noId, true));
        Assert.Equal("X", SerPack.UnpackPlayerInfo(noId, false).PublicName);
        Assert.Null(SerPack.UnpackPlayerInfo(new Dictionary<string, object> { { "publicId", "a" } }, true));
        Assert.Equal("a", SerPack.UnpackPlayerInfo(new Dictionary<string, object> { { "publicId", "a" } }, false).PublicId);
        sent["updateTime"] = "yesterday";
        // An unparseable update time is refused too.
        Assert.Null(SerPack.UnpackPlayerInfo(sent, true));
    }

    [Fact]
    public void CryptSha1GivesTheKnownDigestOfAsciiBytes()
    {
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Crypt.sha1("abc"));
        // Characters outside ASCII are hashed as '?'.
        Assert.Equal(Crypt.sha1("J?rg"), Crypt.sha1("J\u00f6rg"));
    }

    [Fact]
    public void AntiRenletecValuesReadBackWhatWasStored()
    {
        for (int n = 0; n < 20; n++)
        {
            // Each value, including the int and float extremes, must read back exactly, over 20
            // rounds.
            foreach (int v in new[] { 0, 1, -1, 1005550, int.MaxValue, int.MinValue })
                Assert.Equal(v, (int)(AntiRenletecInt)v);
            foreach (float v in new[] { 0f, -3.1415927f, 1005550.9f, 143093420000f })
                Assert.Equal(v, (float)(AntiRenletecFloat)v);
        }
        // A value stored with a key reads back with the same key.
        Assert.Equal(42, new AntiRenletecInt(42, "k").ReadValue("k"));
    }

    static void AddToPart(object value, Func<object, object> change)
    {
        FieldInfo c = value.GetType().GetField("c", BindingFlags.NonPublic | BindingFlags.Instance);
        c.SetValue(value, change(c.GetValue(value)));
    }

    [Fact]
    public void AntiRenletecCatchesATamperedValueOrWrongKey()
    {
        AntiRenletecInt i = 500;
        AddToPart(i, c => (long)c + 1000);
        // ReadUnsafe skips the check and shows the changed value (500 + 1000). ReadValue finds the
        // change and throws.
        Assert.Equal(1500, i.ReadUnsafe());
        Assert.Throws<RenletecException>(() => i.ReadValue());

        AntiRenletecFloat f = new AntiRenletecFloat(2.5f);
        AddToPart(f, c => (double)c + 1000);
        // The float's stored part is a double: 2.5 + 1000 reads back unchecked as 1002.5.
        Assert.Equal(1002.5f, f.ReadUnsafe(), 3);
        Assert.Throws<RenletecException>(() => (float)f);

        // Reading with a key other than the one it was stored with throws.
        Assert.Throws<RenletecException>(() => new AntiRenletecInt(7, "key").ReadValue("other"));
    }

    [Fact]
    public void CollectionsRandomSelectReachesEveryEntryOfListsAndSets()
    {
        ICollection<int>[] collections = { new List<int> { 1, 2, 3 }, new HashSet<int> { 1, 2, 3 } };
        foreach (ICollection<int> collection in collections)
        {
            HashSet<int> seen = new HashSet<int>();
            // 300 draws from three entries, for both a list and a set.
            for (int n = 0; n < 300; n++)
                seen.Add(Collections.RandomSelect(collection));
            Assert.Equal(new[] { 1, 2, 3 }, seen.OrderBy(x => x));
        }
    }

    [Fact]
    public void CollectionsAddAndRemoveEntries()
    {
        List<int> weapons = new List<int> { 1, 2 };
        // With true, values already present are skipped, and so are repeats in the input: {1,2}
        // plus {2,3,3} gives {1,2,3}.
        Collections.AddRange(weapons, new[] { 2, 3, 3 }, true);
        Assert.Equal(new[] { 1, 2, 3 }, weapons);
        Collections.AddRange(weapons, new[] { 1 });
        Collections.AddRange(weapons, null);
        // Without the flag, 1 is appended again, and a null range adds nothing.
        Assert.Equal(new[] { 1, 2, 3, 1 }, weapons);
        // Every 1 is removed, while 4, which is absent, is ignored.
        Collections.RemoveAll(weapons, new[] { 1, 4 });
        Assert.Equal(new[] { 2, 3 }, weapons);
        Assert.Throws<ArgumentNullException>(() => Collections.RemoveAll<int>(null, weapons));
        Assert.True(Collections.Contains(weapons, 3));
        Assert.False(Collections.Contains(null, 3));
        Assert.True(Collections.IsNullOrEmpty<int>(null));
        Assert.True(Collections.IsNullOrEmpty(new List<int>()));
    }

    [Fact]
    public void CollectionsSameContentsComparesArraysListsAndDictionaries()
    {
        Assert.True(Collections.SameContents((Array)new object[] { 1L, "a", null }, new object[] { 1L, "a", null }));
        // Arrays are compared in order and by length, and a null second argument is never equal.
        Assert.False(Collections.SameContents((Array)new[] { 1, 2 }, new[] { 2, 1 }));
        Assert.False(Collections.SameContents((Array)new[] { 1 }, new[] { 1, 2 }));
        Assert.False(Collections.SameContents((Array)new int[0], null));
        Assert.True(Collections.SameContents(new List<object> { 1L, "a" }, new List<object> { 1L, "a" }));
        Assert.False(Collections.SameContents(new List<object> { 1L, "a" }, new List<object> { 1L, "b" }));
        Dictionary<string, object> d = new Dictionary<string, object> { { "e", 1.5 }, { "c", "DE" } };
        // Dictionaries are equal regardless of key order, but a key name or the number of keys may
        // not differ.
        Assert.True(Collections.SameContents(d, new Dictionary<string, object> { { "c", "DE" }, { "e", 1.5 } }));
        Assert.False(Collections.SameContents(d, new Dictionary<string, object> { { "c", "DE" }, { "x", 1.5 } }));
        Assert.False(Collections.SameContents(d, new Dictionary<string, object> { { "c", "DE" } }));
    }

    [Fact]
    public void CollectionsGettersReadJsonValues()
    {
        // The values go through JSON first, so the getters see the parser's types rather than the
        // ones set here.
        Dictionary<string, object> data = ThroughJson(new Dictionary<string, object> {
            { "n", 7 }, { "f", 2.5f }, { "uw", new List<object> { 1, 2 } }, { "d", new Dictionary<string, object>() }, { "b", true }, { "s", "x" },
            { "t", "1.5" }, { "z", null } });
        Assert.Equal(7, Collections.GetInt(data, "n"));
        Assert.Equal(7f, Collections.GetFloat(data, "n"));
        Assert.Equal(2.5f, Collections.GetFloat(data, "f"));
        Assert.Equal(new[] { 1, 2 }, Collections.GetArray<int>(data, "uw"));
        Assert.Empty(Collections.GetDictionary<string, object>(data, "d"));
        Assert.True(Collections.GetBool(data, "b"));
        // A number is read as its text.
        Assert.Equal("7", Collections.GetString(data, "n"));
        Assert.Null(Collections.GetInt(data, "missing"));
        // A missing key and a null value both give null.
        Assert.Null(Collections.GetInt(data, "z"));
        Assert.Null(Collections.GetFloat(data, "z"));
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a device with decimal commas
        // Under a culture that writes decimal commas, "1.5" is still read as 1.5.
        try { Assert.Equal(1.5f, Collections.GetFloat(data, "t")); }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Null(Collections.GetArray<int>(null, "uw"));
        // A value of the wrong type throws instead of giving null.
        Assert.ThrowsAny<Exception>(() => Collections.GetBool(data, "s"));
        Assert.ThrowsAny<Exception>(() => Collections.GetDictionary<string, object>(data, "s"));
    }
}
