/*
 * Implements the social provider on top of Steamworks. Init caches the player, registers the stat
 * callbacks, requests the current stats and starts a leaderboard lookup for each configured
 * leaderboard. Most public calls queue closures instead of calling Steam directly. Update, which
 * the game must keep calling after Init, drains those queues once Steam callbacks have set the
 * shared flags m_hasStats, m_onStatSubmission, m_storeStat and m_leaderboardUpdated. Achievements
 * and leaderboards are keyed by game ID, but Steam callbacks are matched back to them by their
 * platform names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Steamworks;

namespace pellavel.social
{
    public class Social_Steam : ISocialProvider
    {
        /// <summary>
        /// Steam-side achievement record. Its identity and stat binding come from the params it
        /// wraps, while progress, title and description are written by the stats callbacks and by
        /// SubmitAchievement.
        /// </summary>
        private class Achievement : IAchievement, IAchievementParams
        {
            IAchievementParams m_params;

            public Achievement( IAchievementParams param)
            {
                m_params = param;
            }

            //IAchievement
            public string gameID
            {
                get { return m_params.gameID;  }
            }

            public string platformID
            {
                get { return m_params.platformID; }
            }

            /// <summary>
            /// Derived from progress, so any value at or above 100 percent counts as unlocked, such
            /// as the 100 set for an achievement Steam reports as unlocked.
            /// </summary>
            public bool achieved
            {
                get { return percentCompleted >= 100; }
            }

            public double percentCompleted
            {
                get;
                set;
            }

            public double currentValue
            {
                get;
                set;
            }

            /// <summary>
            /// The amount the progress has to reach. percentCompleted is computed as currentValue *
            /// 100 / value, so a value of 10 with a current value of 3 gives 30.
            /// </summary>
            public double value
            {
                get;
                set;
            }

            public AchievementStatType statType
            {
                get { return m_params.statType; }
            }

            public string statID
            {
                get { return m_params.statID; }
            }

            public string title
            {
                get;
                set;
            }

            public string description
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Local player profile with a score cache per leaderboard. The name and hex ID are fixed
        /// at construction, and no image is provided.
        /// </summary>
        public class UserProfile : IUserProfile
        {
            Dictionary<string, Int64> m_leaderboards = new Dictionary<string, long>();

            public UserProfile(string id, string name)
            {
                this.id = id;
                this.name = name;
            }

            //IUserProfile
            public string id
            {
                get;
                private set;
            }

            public string name
            {
                get;
                private set;
            }

            public UnityEngine.Texture2D image
            {
                get { return null; }
            }

            /// <summary>
            /// Returns -1 for a leaderboard with no cached score. SetScore never stores negatives,
            /// so -1 cannot collide with a stored score.
            /// </summary>
            public Int64 GetScore(string leaderboardID)
            {
                Int64 ret;
                if (!m_leaderboards.TryGetValue(leaderboardID, out ret))
                    return -1;

                return ret;
            }

            public Dictionary<string, Int64> GetScores()
            {
                // Returns a copy, so callers cannot change the cache through it.
                return new Dictionary<string, Int64>(m_leaderboards);
            }

            internal void SetScore(string leaderboardID, Int64 score)
            {
                // Empty IDs and negative scores are ignored.
                if (!string.IsNullOrEmpty(leaderboardID) && score >= 0)
                    m_leaderboards[leaderboardID] = score;
            }
        }

        /// <summary>
        /// State for one leaderboard: the Steam handle, which is found asynchronously; the three
        /// call results whose Steam calls feed the OnLeaderboard handlers; and the upload handlers
        /// waiting for OnLeaderboardScoreUploaded.
        /// </summary>
        private class Leaderboard : ILeaderboard, ILeaderboardParams
        {
            private ILeaderboardParams m_params;
            
            /// <summary>
            /// Keeps its default value until OnLeaderboardFindResult stores the handle it found by
            /// name.
            /// </summary>
            public SteamLeaderboard_t steamLeaderboard;
            public CallResult<LeaderboardFindResult_t> onLeaderboardFindResultCallResult;
            public CallResult<LeaderboardScoresDownloaded_t> onLeaderboardScoresDownloadedCallResult;
            public CallResult<LeaderboardScoreUploaded_t> onLeaderboardScoreUploadedCallResult;
            /// <summary>
            /// Handlers of uploads still in flight. The next upload result for this leaderboard
            /// invokes and clears all of them.
            /// </summary>
            public List<Action<string>> uploadHandlers = new List<Action<string>>();
            
            public Leaderboard(string userID, ILeaderboardParams param)
            {
                this.userID = userID;
                m_params = param;
            }

            /// <summary>
            /// Set by OnLeaderboardScoresDownloaded when the player's entry download finishes, even
            /// if there was no entry. Requests queued in m_leaderboardRequests run only after this
            /// is set.
            /// </summary>
            public bool ready
            {
                get;
                set;
            }

            public string gameID { get { return m_params.gameID; } }

            public string platformID { get { return m_params.platformID; } }
            
            public string userID
            {
                get;
                private set;
            }

            /// <summary>
            /// The player's best known score. It is seeded from the downloaded entry and only ever
            /// raised by SubmitLeaderboard.
            /// </summary>
            public Int64 value
            {
                get;
                set;
            }

            /// <summary>
            /// Exposes the raw handle value, which stays at its default until the find result
            /// arrives.
            /// </summary>
            public object platformSpecificID { get { return steamLeaderboard.m_SteamLeaderboard; } }

            public string title
            {
                get;
                set;
            }

            public string description
            {
                get;
                set;
            }
        }
        
        /// <summary>
        /// Kept from Init for OnUserStatsReceived, which builds m_achievements from these params.
        /// </summary>
        private IAchievementParams[] m_achievementParams;
        private IUserProfile[] m_friends = new IUserProfile[0];
        private UserProfile m_player;

        /// <summary>
        /// Keyed by game ID. It stays empty until the first successful stats callback.
        /// </summary>
        private Dictionary<string, Achievement> m_achievements = new Dictionary<string, Achievement>();
        /// <summary>
        /// Keyed by game ID, with one entry for each leaderboard param given to Init.
        /// </summary>
        private Dictionary<string, Leaderboard> m_leaderboards = new Dictionary<string, Leaderboard>();

        /// <summary>
        /// Deferred LoadAchievements closures. Update runs them only after m_hasStats is set.
        /// </summary>
        private List<Action> m_achievementRequests = new List<Action>();
        /// <summary>
        /// Deferred plain achievement unlocks, which run on the next Update.
        /// </summary>
        private List<Action> m_achievementSubmissions = new List<Action>();
        /// <summary>
        /// Handlers waiting for each achievement's game ID; OnAchievementStored completes them.
        /// </summary>
        private Dictionary<string, List<Action<string>>> m_achievementSubmissionHandlers = new Dictionary<string, List<Action<string>>>();

        /// <summary>
        /// Stat submissions run one at a time. Update dequeues one only while m_onStatSubmission is
        /// false, and the handler stored here receives the result of the next OnUserStatsStored.
        /// </summary>
        private Action<string> m_currentStatSubmissionHandler;
        private Queue<Action> m_statSubmissions = new Queue<Action>();
        
        private List<Action> m_leaderboardSubmissions = new List<Action>();
        
        /// <summary>
        /// Closures waiting for a leaderboard to become ready, keyed by the leaderboard's game ID.
        /// </summary>
        private Dictionary<string, List<Action>> m_leaderboardRequests = new Dictionary<string, List<Action>>();
        
        /// <summary>
        /// The running app's game ID. Callbacks are compared against it so that results for another
        /// game are ignored.
        /// </summary>
        private CGameID m_GameID;
        /// <summary>
        /// The callback objects are held in fields so the registrations made in Init stay
        /// referenced.
        /// </summary>
        private Callback<UserStatsReceived_t> m_UserStatsReceived;
        private Callback<UserStatsStored_t> m_UserStatsStored;
        private Callback<UserAchievementStored_t> m_UserAchievementStored;

        /// <summary>
        /// m_hasStats means the current stats have arrived. m_storeStat means a value was set and
        /// StoreStats is due on this Update. m_leaderboardUpdated means some leaderboard became
        /// ready. m_onStatSubmission means a stat submission is waiting for its stored callback.
        /// </summary>
        private bool m_hasStats;
        private bool m_storeStat;
        private bool m_leaderboardUpdated;
        private bool m_onStatSubmission;

        //ISocialProvider
        public bool authenticated
        {
            // Reports Steam availability directly, whether or not Init has run.
            get {  return SteamManager.Initialized; }
        }

        public IUserProfile profile
        {
            get { return m_player; }
        }

        public IUserProfile[] friends
        {
            get { return m_friends; }
        }

        /// <summary>
        /// Set only at the end of a successful Init; most methods below do nothing or report an
        /// error while it is false.
        /// </summary>
        bool m_initialized;
        /// <summary>
        /// Runs once. A repeated call returns at once, and a call made before Steam is initialized
        /// returns without effect, so that call can be repeated later.
        /// </summary>
        public void Init(IAchievementParams[] achievements, ILeaderboardParams[] leaderboardParams, object param, object state)
        {
            if (m_initialized)
                return;

            if (!SteamManager.Initialized)
                return;

            m_achievementParams = achievements;
            
            m_GameID = new CGameID(SteamUtils.GetAppID());
            
            CSteamID id = SteamUser.GetSteamID();
            // The player ID is the 64-bit Steam ID written as upper-case hexadecimal; for example,
            // an ID of 255 would give FF. Each leaderboard records this ID as its user.
            this.m_player = new UserProfile(id.m_SteamID.ToString("X"), SteamFriends.GetPersonaName());

            m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

            // The result arrives in OnUserStatsReceived, which fills m_achievements and sets
            // m_hasStats.
            SteamUserStats.RequestCurrentStats();
            
            foreach(var par in leaderboardParams)
            {
                Leaderboard leadBoard = new Leaderboard(profile.id, par);
                leadBoard.onLeaderboardFindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
                leadBoard.onLeaderboardScoresDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
                leadBoard.onLeaderboardScoreUploadedCallResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
                // The platform ID is used as the Steam leaderboard name. The find and download
                // callbacks map the name back to this entry, and the download marks it ready.
                var apiCall = SteamUserStats.FindLeaderboard(leadBoard.platformID); 
                leadBoard.onLeaderboardFindResultCallResult.Set(apiCall);

                // Add throws on a duplicate game ID, which also leaves m_initialized false.
                m_leaderboards.Add(par.gameID, leadBoard);
            }
            
            m_initialized = true;
        }

        public void Flush() { }

        public object GetState()
        {
            return null;
        }
        public void Authenticate(Action<string> handler)
        {
            // There is no separate Steam sign-in. The handler gets null when Steam is available
            // and "error" otherwise.
            if (!m_initialized)
                return;

            handler?.Invoke((m_initialized && authenticated) ? null : "error");
        }

        public void LoadFriends(Action<string> handler)
        {
            if (!m_initialized)
                return;

            // No friends are fetched, so the friends list stays empty and the handler receives
            // success.
            handler.Invoke(null);
        }

        public void LoadAchievements(string[] ids, Action<IAchievement[], string> handler)
        {
            if (!m_initialized)
                return;

            // The lookup is deferred until Update sees m_hasStats, so it reflects Steam's stored
            // state. Requested IDs that are missing from m_achievements are left out rather than
            // reported as errors.
            m_achievementRequests.Add( () => {
                List<IAchievement> achievements = new List<IAchievement>();

                foreach (var key in ids)
                {
                    Achievement achievement;
                    if (!m_achievements.TryGetValue(key, out achievement))
                        continue;

                    achievements.Add(achievement);
                }

                handler.Invoke(achievements.ToArray(), null);
            });
        }

        public void LoadLeaderboard(string id, Action<ILeaderboard, string> handler)
        {
            if (handler == null)
                return;

            if (!m_initialized)
            {
                handler.Invoke(null, "not initialized");
                return;
            }

            if (string.IsNullOrEmpty(id))
            {
                handler.Invoke(null, "invalid leaderboard id");
                return;
            }

            var leaderboard = GetLeaderboard(id);
            if (leaderboard == null)
            {
                handler.Invoke(null, "leaderboard '" + id + "' not found");
                return;
            }

            // A ready leaderboard is returned at once. Otherwise the handler is queued under the
            // ID, and Update calls it after the player's entry has been downloaded.
            if(leaderboard.ready)
            {
                handler.Invoke(leaderboard, null);
                return;
            }

            if(!m_leaderboardRequests.ContainsKey(id))
                m_leaderboardRequests[id] = new List<Action>();

            m_leaderboardRequests[id].Add(() =>
            {
                handler.Invoke(leaderboard, null);
            });
        }

        public void SubmitAchievement(string id, double percent, double currentValue, Action<string> handler)
        {
            if(!m_initialized)
            {
                handler.Invoke("not initialized");
                return;
            }

            var ach = GetAchievement(id);
            if(ach == null)
            {
                handler.Invoke("unknown achievement " + id);
                return;
            }

            // Progress is recorded on the cached achievement at once. The Steam write is deferred
            // to Update, in one of the two ways below.
            ach.currentValue = currentValue;
            ach.percentCompleted = percent;

            // Achievements bound to a stat queue a stat write, using currentValue either truncated
            // to int or as a float. The handler receives the result of the StoreStats call that
            // follows.
            if(!string.IsNullOrEmpty(ach.statID))
            {
                m_statSubmissions.Enqueue(() => {
                    m_currentStatSubmissionHandler = handler;

                    switch (ach.statType)
                    {
                        case AchievementStatType.Int:
                            SteamUserStats.SetStat(ach.statID, (int)currentValue);
                            m_storeStat = true;
                            break;
                        case AchievementStatType.Float:
                            SteamUserStats.SetStat(ach.statID, (float)currentValue);
                            m_storeStat = true;
                            break;
                    }
                });
            }
            else
            {
                // A plain achievement below 100 percent has nothing to send to Steam, so the call
                // succeeds at once. For example, a percent of 50 only updates the cache.
                if (percent < 100)
                {
                    handler.Invoke(null);
                    return;
                }

                m_achievementSubmissions.Add(() =>
                {
                    List<Action<string>> handlers;
                    // The handler is registered under the game ID, so OnAchievementStored can
                    // complete it when Steam confirms the unlock.
                    if (!m_achievementSubmissionHandlers.TryGetValue(id, out handlers))
                    {
                        handlers = new List<Action<string>>();
                        m_achievementSubmissionHandlers.Add(id, handlers);
                    }
                    handlers.Add(handler);

                    SteamUserStats.SetAchievement(ach.platformID);
                    m_storeStat = true;
                });
            }
        }

        /// <summary>
        /// Works like LoadLeaderboard: on a ready leaderboard the upload runs at once, and
        /// otherwise it waits in m_leaderboardRequests until the handle is known.
        /// </summary>
        public void SubmitLeaderboard(string id, Int64 value, Action<string> handler)
        {
            if (!m_initialized)
                return;

            var leaderboard = GetLeaderboard(id);

            if(leaderboard == null)
            {
                handler.Invoke("leaderboard '" + id + "' not found");
                return;
            }

            Action action = () => {
                // The cached value only goes up, in line with KeepBest, which makes Steam keep the
                // higher of the stored and uploaded scores. For example, a cached 500 with 300
                // submitted stays 500.
                if(leaderboard.value < value)
                {
                    leaderboard.value = value;
                }

                // Added before the upload call, so OnLeaderboardScoreUploaded will find it.
                leaderboard.uploadHandlers.Add(handler);
                
                var apiCall = SteamUserStats.UploadLeaderboardScore(leaderboard.steamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, (int)value, null, 0);
                leaderboard.onLeaderboardScoreUploadedCallResult.Set(apiCall);
            };

            if(leaderboard.ready)
            {
                action.Invoke();
                return;
            }
            
            if (!m_leaderboardRequests.ContainsKey(id))
                m_leaderboardRequests[id] = new List<Action>();

            m_leaderboardRequests[id].Add(action);
        }

        public void ShowAchievementsUI()
        {
            // not supported
            if (!m_initialized)
                return;
        }

        public void ShowLeaderboardUI()
        {
            // not supported
            if (!m_initialized)
                return;
        }

        /// <summary>
        /// The order of steps matters. Queued actions that set m_storeStat run before the
        /// StoreStats check, so their writes are stored within the same Update.
        /// </summary>
        public void Update()
        {
            if (!m_initialized)
                return;

            // Achievement requests wait here until the stats have arrived.
            if(m_hasStats && m_achievementRequests.Count > 0)
            {
                m_achievementRequests.ForEach((a) => a());
                m_achievementRequests.Clear();
            }

            if (m_achievementSubmissions.Count > 0)
            {
                m_achievementSubmissions.ForEach((s) => s());
                m_achievementSubmissions.Clear();
            }

            // Only one stat submission is in flight at a time. OnUserStatsStored clears
            // m_onStatSubmission so the next one can start.
            if(!m_onStatSubmission && m_statSubmissions.Count > 0)
            {
                var action = m_statSubmissions.Dequeue();
                m_onStatSubmission = true;

                action();
            }

            if(m_storeStat)
            {
                m_storeStat = false;

                SteamUserStats.StoreStats();
            }

            if(m_leaderboardUpdated)
            {
                m_leaderboardUpdated = false;
                
                // Requests for leaderboards that are still not ready stay queued for a later pass.
                foreach(var kv in m_leaderboardRequests)
                {
                    if(m_leaderboards[kv.Key].ready)
                    {
                        kv.Value.ForEach((h) => h());
                        kv.Value.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// The achievement is matched by its Steam name. If there is no maximum progress it counts
        /// as fully unlocked; otherwise progress is current over maximum, so 3 of 10 gives 30
        /// percent. All handlers waiting for that game ID then receive success.
        /// </summary>
        private void OnAchievementStored(UserAchievementStored_t pCallback)
        {
            // we may have gotten a callback for a different game
            if ((ulong)m_GameID != pCallback.m_nGameID)
                return;

            string plID = pCallback.m_rgchAchievementName;
            var ach = m_achievements.Values.FirstOrDefault(v => v.platformID == plID);
            if(ach != null)
            {
                if (pCallback.m_nMaxProgress == 0)
                    ach.percentCompleted = 100;
                else
                {
                    ach.currentValue = pCallback.m_nCurProgress;
                    ach.value = pCallback.m_nMaxProgress;
                    ach.percentCompleted = ach.currentValue * 100 / ach.value;
                }
            }

            List<Action<string>> handlers;
            if (ach != null && m_achievementSubmissionHandlers.TryGetValue(ach.gameID, out handlers))
            {
                handlers.ForEach((h) => h(null));
                handlers.Clear();
            }
        }

        /// <summary>
        /// Completes the stat submission in flight and lets Update start the next one. The handler
        /// receives null on an OK result and "error" otherwise.
        /// </summary>
        private void OnUserStatsStored(UserStatsStored_t pCallback)
        {
            // we may have gotten a callback for a different game
            if ((ulong)m_GameID != pCallback.m_nGameID)
                return;

            m_onStatSubmission = false;

            m_currentStatSubmissionHandler?.Invoke(EResult.k_EResultOK == pCallback.m_eResult ? null : "error");
        }

        /// <summary>
        /// Builds or refreshes one Achievement for each configured param, using Steam's unlock
        /// state and display strings.
        /// </summary>
        private void OnUserStatsReceived(UserStatsReceived_t pCallback)
        {
            // we may have gotten a callback for a different game
            if (!SteamManager.Initialized)
                return;

            if (pCallback.m_nGameID != (ulong)m_GameID)
                return;

            if (pCallback.m_eResult != EResult.k_EResultOK)
            {
                LOG.Warning("RequestStats - failed, " + pCallback.m_eResult);
                return;
            }

            // load achievements
            LOG.Log("Received stats and achievements from Steam\n");

            foreach (var achievement in m_achievementParams)
            {
                bool ret;
                string pchName = achievement.platformID;

                // A false return means Steam does not know this name, so no entry is created for
                // it.
                if (!SteamUserStats.GetAchievement(pchName, out ret))
                {
                    LOG.Warning("SteamUserStats.GetAchievement failed for Achievement " + pchName + "\nIs it registered in the Steam Partner site?");
                    continue;
                }

                Achievement ach;
                if (!m_achievements.TryGetValue(achievement.gameID, out ach))
                {
                    ach = new Achievement(achievement);
                    m_achievements.Add(achievement.gameID, ach);
                }

                // Unlocked maps to 100 percent and locked maps to 0, until the stat progress below
                // refines the locked case.
                ach.percentCompleted = ret ? 100 : 0;
                ach.title = SteamUserStats.GetAchievementDisplayAttribute(pchName, "name");
                ach.description = SteamUserStats.GetAchievementDisplayAttribute(pchName, "desc");

                ach.value = achievement.value;

                // we don't want to update an achievement stat until it's unlocked
                // this avoids having to deal with troublesome "cap" breaks, since the game
                // can check the achievement lock or progress %
                if (!ret && !string.IsNullOrEmpty(ach.statID))
                {
                    // Progress comes from the bound stat; for example, a stat of 25 against a
                    // value of 50 gives 50 percent. If the stat cannot be read, or the stat type
                    // is neither case, the 0 percent set above is kept.
                    double tmpProgress;
                    switch (ach.statType)
                    {
                        case AchievementStatType.Int:
                            int iprog;
                            if (!SteamUserStats.GetStat(ach.statID, out iprog))
                                continue;
                            tmpProgress = iprog;
                            break;
                        case AchievementStatType.Float:
                            float fprog;
                            if (!SteamUserStats.GetStat(ach.statID, out fprog))
                                continue;
                            tmpProgress = fprog;
                            break;
                        default:
                            continue;
                    }
                    ach.currentValue = tmpProgress;
                    ach.percentCompleted = tmpProgress * 100 / ach.value;
                }
            }
            // Set even when some achievements were skipped, which releases the queued
            // LoadAchievements calls.
            m_hasStats = true;
        }

        /// <summary>
        /// A found leaderboard is matched by its Steam name, and then only the player's own entry
        /// is downloaded. A failed or missing lookup leaves the leaderboard not ready.
        /// </summary>
        private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
        {
            if (bIOFailure || pCallback.m_bLeaderboardFound == 0)
                return;

            var lid = SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);
            var ld = m_leaderboards.Values.FirstOrDefault(ll => ll.platformID == lid);
            if (ld == null)
                return;
            
            ld.steamLeaderboard = pCallback.m_hSteamLeaderboard;

            var apiCall = SteamUserStats.DownloadLeaderboardEntriesForUsers(ld.steamLeaderboard, new CSteamID[] { SteamUser.GetSteamID() }, 1);
            ld.onLeaderboardScoresDownloadedCallResult.Set(apiCall);
        }

        /// <summary>
        /// Marks the leaderboard ready whether or not the player has an entry. If there is an
        /// entry, its score replaces the cached value.
        /// </summary>
        private void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
        {
            if (bIOFailure)
                return;

            var lid = SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);
            var ld = m_leaderboards.Values.FirstOrDefault(ll => ll.platformID == lid);
            if (ld == null)
                return;

            ld.ready = true;
            m_leaderboardUpdated = true;

            if (pCallback.m_cEntryCount > 0)
            {
                LeaderboardEntry_t lbe;
                if (SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, 0, out lbe, null, 0))
                {
                    ld.value = lbe.m_nScore;
                }
            }
        }

        /// <summary>
        /// Notification of upload completion.
        /// </summary>
        private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
        {
            var lid = SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);
            var ld = m_leaderboards.Values.FirstOrDefault(ll => ll.platformID == lid);
            if (ld == null)
                return;

            // Every waiting handler gets the same outcome: null unless an I/O failure occurred.
            string res = null;
            if (bIOFailure)
                res = "leaderboard " + lid + " upload failed";

            ld.uploadHandlers.ForEach((h) => h(res));
            ld.uploadHandlers.Clear();
        }

        /// <summary>
        /// Returns null for an empty ID or one that was not loaded.
        /// </summary>
        private Achievement GetAchievement(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            Achievement result;
            m_achievements.TryGetValue(id, out result);

            return result;
        }

        /// <summary>
        /// Returns null for an empty ID or one that was not configured in Init.
        /// </summary>
        private Leaderboard GetLeaderboard(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            Leaderboard result;
            m_leaderboards.TryGetValue(id, out result);

            return result;
        }

        /// <summary>
        /// Collects the friend IDs followed by the player's ID, so the result has one more element
        /// than the friends list. With no friends it holds only the player's ID.
        /// </summary>
        private string[] GetAllUserDs()
        {
            string[] result = new string[m_friends.Length + 1];

            for (int i = 0; i < m_friends.Length; ++i)
                result[i] = m_friends[i].id;

            result[m_friends.Length] = profile.id;

            return result;
        }
    }

}
