using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MiniJSON;
using ElriNex;

namespace ElriNex
{
    /// <summary>
    /// Helpers for packing various types of data into dictionaries and converting them to JSON
    /// format for transmission to or from the server.
    /// </summary>
    public static class SerPack
    {
        /// <summary>
        /// Serialize an AccountCore to a generic dictionary, suitable for convertion to JSON for
        /// transmission to the server or elsewhere
        /// </summary>
        /// <param name="player">The AccountCore to pack into a dictionary format</param>
        /// <param name="packForSending">Leave this default to pack an AccountCore packet for
        /// normal client use.  Pass true to leave out the account's server update time,
        /// lastSyncState, and other fields that the servers don't expect.</param>
        public static Dictionary<string, object> PackPlayerInfo(AccountCore player, bool packForSending = false)
        {
            // Only fields that hold a value become keys, so a missing key means "not set" rather
            // than empty.
            Dictionary<string, object> playerDict = new Dictionary<string,object>();

            // Only include these fields if they have meaningful values
            if (!string.IsNullOrEmpty(player.PublicId))
                playerDict["publicId"] = player.PublicId;
            if (!string.IsNullOrEmpty(player.PublicName))
                playerDict["publicName"] = player.PublicName;

            // Sending mode leaves out the login ids, the update time and the sync state.
            if (!packForSending)
            {
                if (!string.IsNullOrEmpty(player.email))
                    playerDict["email"] = player.email;
                if (!string.IsNullOrEmpty(player.fbId))
                    playerDict["fbId"] = player.fbId;
                if (!string.IsNullOrEmpty(player.gcId))
                    playerDict["gcId"] = player.gcId;
                if (!string.IsNullOrEmpty(player.gpgId))
                    playerDict["gpgId"] = player.gpgId;

                if (player.ServerUpdateTime.HasValue)
                    playerDict["updateTime"] = Times.FormatUTCDateTime(player.ServerUpdateTime.Value);
                if (player.lastSyncState != null)
                    playerDict["lastSyncState"] = PackPlayerInfo(player.lastSyncState);
            }

            if (player.pubData != null)
                playerDict["pubData"] = player.pubData;
            if (player.privData != null)
                playerDict["privData"] = player.privData;

            return playerDict;
        }

        /// <summary>
        /// Unpack a generic dictionary created by json conversion of data from a server, instantiating
        /// the corresponding AccountCore for it.
        /// </summary>
        /// <param name="playerDict">playerDict The dictionary of player information to unpack into
        /// an AccountCore</param>
        /// <param name="fromServer">fromServer Pass true if the player dictionary is from the
        /// server and should therefore be expected to contain publicId and publicName.  Otherwise,
        /// public id and name are presumed unchanged.</param>
        public static AccountCore UnpackPlayerInfo(Dictionary<string, object> playerDict, bool fromServer)
        {
            // A publicId is required only for dictionaries coming from the server
            string newPlayerId = null;
            // Client-side packets may leave publicId out, which gives an account with a null id.
            if (!playerDict.ContainsKey("publicId"))
            {
                if (fromServer)
                {
                    Debug.LogError("PlayerRequest::UnpackPlayerInfo - player dictionary did not contain publicId");
                    return null;
                }
            } else {
                newPlayerId = (string)playerDict["publicId"];
            }

            if (fromServer && !playerDict.ContainsKey("publicName"))
            {
                Debug.LogError("PlayerRequest::UnpackPlayer - player dictionary did not contain publicName");
                return null;
            }

            string newPlayerName = playerDict.ContainsKey("publicName") ? (string)playerDict["publicName"] : null;

            AccountCore newPlayer = new AccountCore(newPlayerId, newPlayerName, null);

            // Unpack optional information.  Fill in fields where they are present.
            if (playerDict.ContainsKey("email"))
                newPlayer.email = (string)playerDict["email"];
            if (playerDict.ContainsKey("fbId"))
                newPlayer.fbId = (string)playerDict["fbId"];
            if (playerDict.ContainsKey("gcId"))
                newPlayer.gcId = (string)playerDict["gcId"];
            if (playerDict.ContainsKey("gpgId"))
                newPlayer.gpgId = (string)playerDict["gpgId"];

            if (playerDict.ContainsKey("updateTime"))
            {
                // An unparseable update time rejects the whole account rather than just dropping
                // the field.
                newPlayer.ServerUpdateTime = Times.ParseUTCDateTime((string)playerDict["updateTime"]);
                if (!newPlayer.ServerUpdateTime.HasValue)
                {
                    Debug.LogError("PlayerRequest::UnpackPlayer - server returned invalid player update time string '" + playerDict["updateTime"] + "'");
                    return null;
                }
            }
            if (playerDict.ContainsKey("pubData"))
                newPlayer.pubData = (Dictionary<string, object>) playerDict["pubData"];
            if (playerDict.ContainsKey("privData"))
                newPlayer.privData = (Dictionary<string, object>) playerDict["privData"];

            // If unpacking a server player, the server always sends back a sync state consistent with the sent state
            // For updatingck client packets, the client has to provide the last sync state it knows.
            if (fromServer)
                newPlayer.lastSyncState = new AccountCore(newPlayer);
            else if (playerDict.ContainsKey("lastSyncState"))
                newPlayer.lastSyncState = UnpackPlayerInfo((Dictionary<string, object>)playerDict["lastSyncState"], false);

            return newPlayer;
        }

        /// <summary>
        /// Serialize an PlayerDataChanges to a generic dictionary, suitable for convertion to JSON for
        /// transmission to the server or elsewhere.
        /// </summary>
        /// <param name="playerChanges">The AccountCoreChanges to pack into a dictionary format</param>
        /// <param name="packForSending">Passed on to PackPlayerInfo.  Removals are packed
        /// either way.</param>
        public static Dictionary<string, object> PackPlayerInfoChanges(AccountCoreChanges playerChanges, bool packForSending = false)
        {
            // The removal lists are added on top of the normal fields, and they are included in
            // both packing modes.
            Dictionary<string, object> playerChangesDict = PackPlayerInfo(playerChanges, packForSending);

            if (playerChanges.pubDataRemovals != null)
                playerChangesDict["pubDataRemovals"] = playerChanges.pubDataRemovals;
            if (playerChanges.privDataRemovals != null)
                playerChangesDict["privDataRemovals"] = playerChanges.privDataRemovals;

            return playerChangesDict;
        }

        /// <summary>
        /// Pack a list of credentials into generic data format suitable for transmission
        /// to the server.  Note that credential keys, when they exist, will still be in
        /// plaintext - so make sure you do this only from a trusted client app!
        /// </summary>
        public static List<Dictionary<string, object>> PackCredentials(List<Credential> credentials)
        {
            // An empty list gives null, so the key can be omitted from the request.
            if (credentials == null || credentials.Count == 0)
                return null;

            List<Dictionary<string, object>> packedCreds = new List<Dictionary<string, object>>();

            foreach (Credential cred in credentials)
            {
                Dictionary<string, object> packedCred = PackCredential(cred);
                packedCreds.Add(packedCred);
            }

            return packedCreds;
        }

        public static Dictionary<string, object> PackCredential(Credential cred)
        {
            Dictionary<string, object> packedCred = new Dictionary<string, object>();

            // The method is stored as long because MiniJSON reads whole numbers back as long, and
            // UnpackCredential unboxes exactly a long.
            packedCred["M"] = (long) cred.Method;
            if (cred.Id != null)
                packedCred["Id"] = cred.Id;
            if (cred.Key != null)
                packedCred["Key"] = cred.Key;

            // EmailAndPassword credentials must be EmailCredential instances, otherwise the cast
            // throws. ReqVer is written only for this method.
            if (cred.Method == AuthMethod.EmailAndPassword)
                packedCred["ReqVer"] = ((EmailCredential) cred).RequireVerification;

            return packedCred;
        }

        /// <summary>
        /// Unpack a list of credentials from the generic data format.  Credentials
        /// that can't be unpacked are skipped.
        /// </summary>
        public static List<Credential> UnpackCredentials(List<object> packed)
        {
            if (packed == null || packed.Count == 0)
                return null;

            List<Credential> creds = new List<Credential>();
            foreach (object packedCred in packed)
            {
                // Every element must be a dictionary. Credentials that unpack to null are skipped,
                // not added.
                Credential cred = UnpackCredential((Dictionary<string, object>) packedCred);
                if (cred != null)
                    creds.Add(cred);
            }

            return creds;
        }

        /// <summary>
        /// Unpack a single credential from the generic data format, instantiating
        /// the credential type matching its authentication method.
        /// </summary>
        public static Credential UnpackCredential(Dictionary<string, object> packed)
        {
            if (!packed.ContainsKey("M"))
                Debug.LogError("SerPack::UnpackCredential - packed format " + Strings.JoinDict<string,object>(",", packed) + " didn't contain method.");
            // Unboxing needs a boxed long. A number outside the enum reaches the default branch
            // and gives null.
            AuthMethod method = (AuthMethod) (long) packed["M"];
            string id = null;
            string key = null;

            if (packed.ContainsKey("Id"))
                id = (string) packed["Id"];
            if (packed.ContainsKey("Key"))
                key = (string) packed["Key"];

            switch (method)
            {
                case AuthMethod.EmailAndPassword:
                    // ReqVer is required for email credentials. A missing key throws
                    // KeyNotFoundException.
                    bool requireVerification = (bool) packed["ReqVer"];
                    return new EmailCredential(id, key, requireVerification);
                case AuthMethod.Facebook:
                    return new FBCredential(id, key);
                case AuthMethod.GameCenter:
                    return new GCCredential(id, key);
                case AuthMethod.GooglePlayGames:
                    return new GPGCredential(id, key);
                case AuthMethod.SecretKey:
                    return new SecretKeyCredential(id, key);
                default:
                    Debug.LogError("SerPack::UnpackCredential - unsupported method " + method + ". Can't instantiate credential.");
                    return null;
            }
        }

        /// <summary>
        /// The server format sends the remaining seconds; the client format stores an absolute UTC
        /// time that survives restarts.
        /// </summary>
        public static Dictionary<string, object> PackGameSession(Session s, bool serverFormat = false)
        {
            if (s == null)
                return null;

            Dictionary<string, object> sessionDict = new Dictionary<string, object>();
            if (s.SessionId != null)
                sessionDict["id"] = s.SessionId;
            if (s.AccountId != null)
                sessionDict["aid"] = s.AccountId;

            if (serverFormat)
            {
                // The value is truncated and is negative once the session has expired. For
                // example, 90.7 seconds left are sent as 90.
                long validSeconds = (long) (s.ValidTo - DateTime.Now).TotalSeconds;
                sessionDict["valid"] = validSeconds;
            }
            else
            {
                sessionDict["validTo"] = Times.FormatUTCDateTime(s.ValidTo);
            }

            return sessionDict;
        }

        public static Session UnpackGameSession(Dictionary<string, object> sessionDict, bool serverFormat = false)
        {
            string id = sessionDict.ContainsKey("id") ? (string) sessionDict["id"] : null;
            string aid = sessionDict.ContainsKey("aid") ? (string) sessionDict["aid"] : null;
            DateTime? validTo = null;

            // The session id and account id are both required, and a missing one gives null with
            // an error logged.
            if (id == null)
            {
                Debug.LogError("GameSession::UnpackSession - session id missing! Can't unpack a valid session.");
                return null;
            }

            if (aid == null)
            {
                Debug.LogError("GameSession::UnpackSession - account id missing! Can't unpack a valid session.");
                return null;
            }

            if (serverFormat)
            {
                // The catch covers a missing key, a value that is not a boxed long, and an
                // out-of-range date alike.
                try
                {
                    int validSeconds = (int) (long) sessionDict["valid"];
                    DateTime now = DateTime.Now;
                    // The expiry is counted from the local clock at the moment of unpacking.
                    validTo = now.AddSeconds(validSeconds);
                }
                catch (Exception e)
                {
                    if (sessionDict.ContainsKey("valid"))
                        Debug.LogError("GameSession::UnpackSession - exception " + e.Message + " while unpacking session.  Server returned invalid value '" + sessionDict["valid"] + "' (" + sessionDict["valid"].GetType().Name + ") for validity time (long int expected)?");
                    else
                        Debug.LogError("GameSession::UnpackSession - server did not return session validity time (long int expected).");
                    return null;
                }
            }
            else
            {
                // In client format validTo must be present and a string, otherwise the cast or
                // lookup throws outside any catch.
                string validToString = (string) sessionDict["validTo"];
                validTo = Times.ParseUTCDateTime(validToString);
                if (!validTo.HasValue)
                {
                    Debug.LogError("PlayerRequest::UnpackSession - invalid session valid to string '" + validToString + "' for session '" + id + "' of player '" + aid + "'");
                    return null;
                }
            }

            return new Session(aid, id, validTo.Value);
        }

        /// <summary>
        /// Pack a list of authentication methods into a generic format suitable
        /// for transmission to the server.
        /// </summary>
        /// <param name="meths">Meths.</param>
        public static List<object> PackAuthMethods(List<AuthMethod> meths)
        {
            // Values are sent as long so that UnpackAuthMethods can unbox them after a MiniJSON
            // round trip.
            if (meths == null || meths.Count == 0)
                return null;

            List<object> packedMeths = new List<object>();
            foreach (AuthMethod meth in meths)
                packedMeths.Add((long) meth);

            return packedMeths;
        }

        /// <summary>
        /// Unpack a list of authentication methods packed in a generic format
        /// into a list of authentication methoods suitable for using in client apps.
        /// </summary>
        /// <param name="packed">The packed list of authentication methods</param>
        public static List<AuthMethod> UnpackAuthMethods(List<object> packed)
        {
            if (packed == null || packed.Count == 0)
                return null;

            List<AuthMethod> unpacked = new List<AuthMethod>();
            foreach (object o in packed)
            {
                // Each element must be a boxed long, or the unbox throws.
                unpacked.Add((AuthMethod) (long) o);
            }

            return unpacked;
        }

        /// <summary>
        /// Pack a list of data constraints into a generic data format
        /// suitable for transmission to the server.
        /// </summary>
        /// <param name="constraints">The list of data constraints to pack</param>
        public static List<Dictionary<string, object>> PackDataConstraints(List<DataConstraint> constraints)
        {
            // Unlike the other list packers, an empty input gives an empty list, and a null input
            // throws.
            List<Dictionary<string, object>> packedConstraints = new List<Dictionary<string, object>>();

            foreach (DataConstraint constraint in constraints)
            {
                Dictionary<string, object> packedConstraint = PackDataConstraint(constraint);
                packedConstraints.Add(packedConstraint);
            }

            return packedConstraints;
        }

        /// <summary>
        /// Pack a data constraint into a generic data format suitable
        /// for transmission to the server
        /// </summary>
        /// <param name="constraint">The data constraint to pack</param>
        public static Dictionary<string, object> PackDataConstraint(DataConstraint constraint)
        {
            return new Dictionary<string, object>() {
                { "k", constraint.dataKey },
                { "f", PackDataFilter(constraint.filter) }
            };
        }

        /// <summary>
        /// Pack a data filter into a generic data format suitable
        /// for transmission to the server, either in search filters
        /// or constraints.
        /// </summary>
        /// <param name="filter">The filter to pack</param>
        public static Dictionary<string, object> PackDataFilter(DataFilter filter)
        {
            Dictionary<string, object> packedFilter = new Dictionary<string, object>();

            if (filter is EqualsFilter)
            {
                packedFilter["op"] = "eq";
                packedFilter["v"] = ((EqualsFilter)filter).Value;
            }
            else if (filter is LikeFilter) {
                packedFilter["op"] = "like";
                packedFilter["v"] = ((LikeFilter) filter).Match;
            }
            else {
                // An unknown filter type still returns an empty dictionary, which is included in
                // the output.
                Debug.LogError("WebObjectRequest::PackDataFilter - could not pack " + filter + " of type " + filter.GetType().Name + ".");
            }

            return packedFilter;
        }

        /// <summary>
        /// Serialize a WebObject to a generic dictionary, suitable for convertion to JSON for
        /// transmission to the server or elsewhere
        /// </summary>
        /// <param name="obj">The WebObject to pack into a dictionary format</param>
        public static Dictionary<string, object> PackWebObject(WebObject obj, bool serverFormat = false)
        {
            // Keys that are not set are omitted. The data and ACL collections are stored by
            // reference.
            Dictionary<string, object> objectDict = new Dictionary<string,object>();

            if (!string.IsNullOrEmpty(obj.PublicId))
                objectDict["publicId"] = obj.PublicId;
            if (!string.IsNullOrEmpty(obj.ObjectType))
                objectDict["objectType"] = obj.ObjectType;
            if (obj.ValidTo.HasValue)
            {
                if (serverFormat)
                {
                    TimeSpan validTime = obj.ValidTo.Value - DateTime.Now;
                    // Remaining seconds are cast to int and are negative once ValidTo has passed.
                    objectDict["valid"] = (int) validTime.TotalSeconds;
                }
                else
                {
                    objectDict["validTo"] = Times.FormatUTCDateTime(obj.ValidTo.Value);
                }
            }
            if (obj.pubData != null)
                objectDict["pubData"] = obj.pubData;
            if (obj.privData != null)
                objectDict["privData"] = obj.privData;
            if (obj.readACL != null)
                objectDict["readACL"] = obj.readACL;
            if (obj.writeACL != null)
                objectDict["writeACL"] = obj.writeACL;
            if (obj.manageACL != null)
                objectDict["manageACL"] = obj.manageACL;

            return objectDict;
        }

        /// <summary>
        /// Unpack a web object from a dictionary, generally deserialized
        /// using MiniJSON.
        /// </summary>
        /// <returns>The web object.</returns>
        /// <param name="objectDict">Data to unpack.</param>
        public static WebObject UnpackWebObject(Dictionary<string, object> objectDict)
        {
            // publicId and objectType are required, and their absence gives null.
            if (!objectDict.ContainsKey("publicId"))
            {
                Debug.LogError("WebObjectRequest::UnpackObject - object dictionary does not contain publicId");
                return null;
            }
            string newObjId = (string)objectDict["publicId"];

            if (!objectDict.ContainsKey("objectType"))
            {
                Debug.LogError("WebObjectRequest::UnpackObject - object dictionary does not contain objectType");
                return null;
            }
            string newObjectType = (string) objectDict["objectType"];
            WebObject newObj = new WebObject(newObjId, newObjectType, null);

            // Only the server's relative "valid" seconds are read here. A bad value is logged and
            // leaves ValidTo unset instead of rejecting the object.
            if (objectDict.ContainsKey("valid"))
            {
                try
                {
                    int validSeconds = (int) (long) objectDict["valid"];
                    newObj.ValidTo = System.DateTime.Now.AddSeconds(validSeconds);
                }
                catch (Exception e)
                {
                    Debug.LogError("WebObjectRequest::UnpackObject - Exception " + e.Message + " while unpacking web object. Server returned invalid value '" + objectDict["valid"] + "' (" + objectDict["valid"].GetType().Name + ") for validity time (integer expected)?");
                }
            }
            // An invalid update time, unlike an invalid "valid", rejects the whole object.
            if (objectDict.ContainsKey("updateTime"))
            {
                newObj.ServerUpdateTime = Times.ParseUTCDateTime((string) objectDict["updateTime"]);
                if (!newObj.ServerUpdateTime.HasValue)
                {
                    Debug.LogError("WebObjectRequest::UnpackObject - server returned invalid update time string '" + objectDict["updateTime"] + "'");
                    return null;
                }
            }
            if (objectDict.ContainsKey("pubData"))
                newObj.pubData = (Dictionary<string, object>)objectDict["pubData"];
            if (objectDict.ContainsKey("privData"))
                newObj.privData = (Dictionary<string, object>)objectDict["privData"];
            if (objectDict.ContainsKey("readACL"))
                newObj.readACL = new List<string>(Collections.Convert<object, string>((List <object>) objectDict["readACL"]));
            if (objectDict.ContainsKey("writeACL"))
                newObj.writeACL = new List<string>(Collections.Convert<object, string>((List<object>) objectDict["writeACL"]));
            if (objectDict.ContainsKey("manageACL"))
                newObj.manageACL = new List<string>(Collections.Convert<object, string>((List<object>) objectDict["manageACL"]));

            // When unpacking data from the server, always include sync state: it's provided by the server
            newObj.lastSyncState = new WebObject(newObj);

            return newObj;
        }


        /// <summary>
        /// Serialize an WebObject to a generic dictionary, suitable for convertion to JSON for
        /// transmission to the server or elsewhere.
        /// </summary>
        /// <param name="changes">The WebObjectChanges to pack into a dictionary format</param>
        public static Dictionary<string, object> PackWebObjectChanges(WebObjectChanges changes, bool serverFormat = false)
        {
            Dictionary<string, object> changesDict = PackWebObject(changes, serverFormat);

            // When ValidTo is set, PackWebObject has already written it, so only a removal needs
            // extra handling. The null is written under "valid" in both formats.
            if (changes.validToChanges)
            {
                // A removed validity time is sent as an explicit null.
                if (!changes.ValidTo.HasValue)
                    changesDict["valid"] = null;
            }

            if (changes.pubDataRemovals != null)
                changesDict["pubDataRemovals"] = changes.pubDataRemovals;
            if (changes.privDataRemovals != null)
                changesDict["privDataRemovals"] = changes.privDataRemovals;
            if (changes.readACLRemovals != null)
                changesDict["readACLRemovals"] = changes.readACLRemovals;
            if (changes.writeACLRemovals != null)
                changesDict["writeACLRemovals"] = changes.writeACLRemovals;
            if (changes.manageACLRemovals != null)
                changesDict["manageACLRemovals"] = changes.manageACLRemovals;

            return changesDict;
        }

        /// <summary>
        /// Pack a list of web object filters into a generic data format
        /// used to serialize them for dispatch to the server.
        /// </summary>
        /// <param name="filters">The filters to pack</param>
        public static List<Dictionary<string, object>> PackWebObjectFilters(List<WebObjectFilter> filters)
        {
            if (filters == null || filters.Count == 0)
                return null;

            List<Dictionary<string, object>> packedFilters = new List<Dictionary<string, object>>();

            foreach (WebObjectFilter filter in filters)
            {
                // Only non-empty members are sent, and a limit of 0 means no limit key. A filter
                // with nothing set is still added as an empty dictionary.
                Dictionary<string, object> packedFilter = new Dictionary<string, object>();

                if (filter.objectTypes != null && filter.objectTypes.Count > 0)
                    packedFilter["objectTypes"] = filter.objectTypes;
                if (filter.objectIds != null && filter.objectIds.Count > 0)
                    packedFilter["objectIds"] = filter.objectIds;
                if (filter.excludedObjectIds != null && filter.excludedObjectIds.Count > 0)
                    packedFilter["excludedObjectIds"] = filter.excludedObjectIds;
                if (filter.limit != 0)
                    packedFilter["limit"] = filter.limit;
                if (filter.pubDataConstraints != null && filter.pubDataConstraints.Count > 0)
                    packedFilter["pubDataConstraints"] = PackDataConstraints(filter.pubDataConstraints);

                packedFilters.Add(packedFilter);
            }

            return packedFilters;
        }


        /// <summary>
        /// Serialize a highscore list to a generic dictionary, suitable for convertion to JSON for
        /// transmission to the server or elsewhere
        /// </summary>
        /// <param name="list">The HighScoreList to pack into a dictionary format</param>
        public static Dictionary<string, object> PackHighscoreList(HighScoreList list)
        {
            if (list == null)
                return null;

            Dictionary<string, object> hscoreList = new Dictionary<string,object>();

            // Enum values go as long to match how MiniJSON returns them.
            hscoreList["name"] = list.listName;
            hscoreList["Ordering"] = (long) list.Ordering;
            hscoreList["ListType"] = (long) list.ListType;
            hscoreList["MaxEntries"] = (long) list.MaxEntries;
            if (list.ScoresKeepStart.HasValue)
                hscoreList["ScoresKeepStart"] = Times.FormatUTCDateTime(list.ScoresKeepStart.Value);
            if (list.ScoresKeepEnd.HasValue)
                hscoreList["ScoresKeepEnd"] = Times.FormatUTCDateTime(list.ScoresKeepEnd.Value);

            if (list.Entries != null)
                hscoreList["Entries"] = PackWebScores(list.Entries, false);

            return hscoreList;
        }

        /// <summary>
        /// Unpack a highscore list from a dictionary, generally deserialized
        /// using MiniJSON.
        /// </summary>
        /// <returns>The high score list.</returns>
        /// <param name="packed">Data to unpack.</param>
        public static HighScoreList UnpackHighscoreList(Dictionary<string, object> packed)
        {
            if (packed == null)
                return null;

            HighScoreList newList = new HighScoreList();

            // Every key is optional here. Keep-start and keep-end times are not checked, so an
            // unparseable string simply leaves the field null.
            if (packed.ContainsKey("name"))
                newList.listName = (string) packed["name"];
            if (packed.ContainsKey("Ordering"))
                newList.Ordering = (HighScoreList.SortOrder) (long) packed["Ordering"];
            if (packed.ContainsKey("ListType"))
                newList.ListType = (HighScoreListType) (long) packed["ListType"];
            if (packed.ContainsKey("MaxEntries"))
                newList.MaxEntries = (int) (long) packed["MaxEntries"];
            if (packed.ContainsKey("ScoresKeepStart"))
                newList.ScoresKeepStart = Times.ParseUTCDateTime((string) packed["ScoresKeepStart"]);
            if (packed.ContainsKey("ScoresKeepEnd"))
                newList.ScoresKeepEnd = Times.ParseUTCDateTime((string) packed["ScoresKeepEnd"]);
            if (packed.ContainsKey("Entries"))
                newList.Entries = UnpackWebScores((List<object>) packed["Entries"]);

            return newList;
        }

        /// <summary>
        /// Pack a high score list into a generic data format suitable
        /// for dispatch to a web server, typically encoded by MiniJSON
        /// </summary>
        /// <returns>The web scores.</returns>
        /// <param name="scores">The high score list to pack</param>
        public static List<object> PackWebScores(List<WebScore> scores, bool forServer)
        {
            // An empty list gives null, and UnpackWebScores reads null back for it.
            if (scores == null || scores.Count == 0)
                return null;

            List<object> packedScores = new List<object>();
            foreach (WebScore score in scores)
            {
                packedScores.Add(PackWebScore(score, forServer));
            }

            return packedScores;
        }

        /// <summary>
        /// Unpack a high score list from the generic data format generated
        /// during deserialization.  Typically, this method would be employed
        /// with MiniJSON.
        /// </summary>
        /// <returns>The web scores.</returns>
        /// <param name="packed">Packed data to unpack</param>
        public static List<WebScore> UnpackWebScores(List<object> packed)
        {
            if (packed == null || packed.Count == 0)
                return null;

            List<WebScore> unpacked = new List<WebScore>();
            
            foreach (object packedScore in packed)
            {
                // Each element must be a dictionary, or the cast throws.
                unpacked.Add(UnpackWebScore((Dictionary<string,object>) packedScore));
            }

            return unpacked;
        }

        /// <summary>
        /// Pack a score into generic format, suitable for
        /// dispatch to the server (typically encoded by MiniJSON).
        /// </summary>
        /// <returns>The score in generic format.</returns>
        /// <param name="score">The web score to pack</param>
        /// <param name="forServer">If set to <c>true</c> for server.</param>
        public static Dictionary<string, object> PackWebScore(WebScore score, bool forServer)
        {
            Dictionary<string, object> packed = new Dictionary<string, object>();

            // Score is serialized as a string to send to the web service.
            packed["s"] = score.score.ToString(CultureInfo.InvariantCulture);

            // Score type, player id and name are omitted from when sent to the server
            if (!forServer)
            {
                packed["st"] = score.scoreType;
                packed["pid"] = score.playerId;
                packed["pname"] = score.playerName;
            }

            if (score.appData != null && score.appData.Count > 0)
                packed["d"] = Json.Serialize(score.appData);
            if (score.verifyData != null && score.verifyData.Count > 0)
                packed["vd"] = Json.Serialize(score.verifyData);
            if (score.performTime != null)
                packed["pt"] = Times.FormatUTCDateTime((DateTime) score.performTime);
            
            return packed;
        }

        /// <summary>
        /// Unpack a score in generic format, usually by memory deserialization
        /// using MiniJSON.
        /// </summary>
        /// <returns>The web score. Constructed from the generic data format.</returns>
        /// <param name="packed">The data to unpack</param>
        public static WebScore UnpackWebScore(Dictionary<string, object> packed)
        {
            if (packed == null)
                return null;

            WebScore unpacked = new WebScore();

            if (packed.ContainsKey("s"))
            {
                // TryParse writes straight into the score field. Thousands separators are allowed,
                // so "1,234.5" parses to 1234.5.
                bool parseSucceeded = float.TryParse((string) packed["s"], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out unpacked.score);
                if (!parseSucceeded)
                {
                    Debug.LogError("SerPack::UnpackWebScore - could not parse score from s '" + (string) packed["s"] + "'.");
                    // A score that is present but unparseable rejects the entry. A missing score
                    // is only logged and leaves the default value.
                    return null;
                }
            }
            else
                Debug.LogError("SerPack::UnpackWebScore - no score in packed: " + Strings.JoinDict(",", packed));
            if (packed.ContainsKey("st"))
                unpacked.scoreType = (string) packed["st"];
            if (packed.ContainsKey("pid"))
                unpacked.playerId = (string) packed["pid"];
            if (packed.ContainsKey("pname"))
                unpacked.playerName = (string) packed["pname"];

            if (packed.ContainsKey("d"))
                unpacked.appData = (Dictionary<string,object>) Json.Deserialize((string) packed["d"]);
            if (packed.ContainsKey("vd"))
                unpacked.verifyData = (Dictionary<string,object>) Json.Deserialize((string) packed["vd"]);
            // An unparseable perform time leaves performTime null without any error.
            if (packed.ContainsKey("pt"))
                unpacked.performTime = Times.ParseUTCDateTime((string) packed["pt"]);

            return unpacked;
        }
    }
}
