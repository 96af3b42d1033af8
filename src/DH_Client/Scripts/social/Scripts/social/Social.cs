/*
 * Mirrors a game's achievements and leaderboards locally, keyed by game ID, and syncs them through
 * a social provider that Init creates as Social_Steam. Init registers the configured entries,
 * restores saved progress from a State object that GetState returned earlier, and queues provider
 * submissions as closures. Update runs those queues, but each one only after
 * RequestAchievementsAndLeaderboards has heard back from the provider, which happens once
 * Authenticate succeeds. The expected order is Init, then Authenticate, then Update on a regular
 * tick, with GetState whenever progress should be persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace pellavel.social
{
    public class Social
    {
        /// <summary>
        /// False until Init has created and initialized the provider; after that it reports the
        /// provider's own login status.
        /// </summary>
        public bool authenticated
        {
            get
            {
                if (!m_providerInitialized)
                    return false;
                return m_provider.authenticated;
            }
        }
        public IUserProfile player
        {
            get
            {
                if (!m_providerInitialized)
                    return null;
                return m_provider.profile;
            }
        }

        /// <summary>
        /// Returns a new array on each call, so callers cannot alter the internal list through it.
        /// </summary>
        public IUserProfile[] friends
        {
            get
            {
                return m_savedFriends.ToArray();
            }
        }

        /// <summary>
        /// Runs once; later calls return at once because m_initialized is set near the end. The
        /// state argument should be the object GetState returned; anything else falls back to an
        /// empty State. Exceptions are logged rather than thrown, and if one occurs before
        /// m_initialized is set, the class stays uninitialized and the public methods that check
        /// that flag do nothing.
        /// </summary>
        public void Init(IAchievementParams[] achievements, ILeaderboardParams[] leaderboards, object param, object state)
        {
            if (m_initialized)
                return;

            m_state = state as State;
            if (m_state == null)
                m_state = new State();

            if (achievements == null)
                achievements = new IAchievementParams[0];

            try
            {
                m_providerName = "steam";
                m_provider = new Social_Steam();
                if (m_provider != null)
                {
                    object providerState = null;
                    // Each provider's saved state is stored under its name, so the provider gets
                    // back exactly what its own GetState produced.
                    if (m_state.providerStates != null)
                        m_state.providerStates.TryGetValue(m_providerName, out providerState);
                    m_provider.Init(achievements, leaderboards, param, providerState);
                    m_providerInitialized = true;
                }

                // register achivements
                foreach (IAchievementParams achievementParams in achievements)
                {
                    // An entry needs both IDs, and a repeated gameID keeps only the first entry.
                    // Submit then queues an upload for each new entry whose target value is
                    // non-zero.
                    if (!string.IsNullOrEmpty(achievementParams.gameID) && !string.IsNullOrEmpty(achievementParams.platformID) && !m_achievements.ContainsKey(achievementParams.gameID))
                    {
                        Achievement ach = new Achievement();
                        ach.gameID = achievementParams.gameID;
                        ach.platformID = achievementParams.platformID;
                        ach.percentCompleted = 0.0;
                        ach.value = achievementParams.value;
                        ach.statType = achievementParams.statType;
                        ach.statID = achievementParams.statID;

                        m_achievements.Add(ach.gameID, ach);
                        Submit(ach);
                    }
                }

                // register leaderboards
                foreach (ILeaderboardParams leaderboardParams in leaderboards)
                {
                    if (!string.IsNullOrEmpty(leaderboardParams.gameID) && !string.IsNullOrEmpty(leaderboardParams.platformID) && !m_leaderboards.ContainsKey(leaderboardParams.gameID))
                    {
                        Leaderboard ld = new Leaderboard(leaderboardParams);
                        m_leaderboards.Add(leaderboardParams.gameID, ld);
                    }
                }

                // This is set before state restoration because SetLeaderboardScore below returns
                // early while m_initialized is false.
                m_initialized = true;

                // For achievements, only percentCompleted and currentValue are restored. Target
                // value, IDs and stat data come from the current configuration, and saved entries
                // whose gameID is no longer configured are dropped.
                if (state != null)
                {
                    if (m_state.achievements != null)
                    {
                        foreach (Achievement item in m_state.achievements)
                        {
                            Achievement stateAchievement;
                            if (m_achievements.TryGetValue(item.gameID, out stateAchievement))
                            {
                                stateAchievement.percentCompleted = item.percentCompleted;
                                stateAchievement.currentValue = item.currentValue;
                            }
                        }
                    }

                    if (m_state.leaderboards != null)
                    {
                        foreach (Leaderboard item in m_state.leaderboards)
                        {
                            Leaderboard stateBoard;
                            if (m_leaderboards.TryGetValue(item.gameID, out stateBoard))
                            {
                                // A fresh board holds 0, so a saved positive score always raises
                                // it and clears uploaded. For example, a saved 300 on a
                                // non-cumulative board becomes value 300, and SetLeaderboardScore
                                // then queues 300 for resubmission.
                                stateBoard.SetValue(item.value);

                                if (!stateBoard.uploaded)
                                {
                                    SetLeaderboardScore(stateBoard.gameID, stateBoard.value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Exception("Social", ex);
            }
        }

        public void Flush()
        {
            m_provider?.Flush();
        }

        /// <summary>
        /// Refreshes the State snapshot in place and returns the same object each time, or null
        /// before Init completes. The arrays hold the live Achievement and Leaderboard objects, not
        /// copies, so later progress shows through the returned object.
        /// </summary>
        public object GetState()
        {
            if (!m_initialized)
                return null;
            m_state.achievements = new Achievement[m_achievements.Count];
            m_achievements.Values.CopyTo(m_state.achievements, 0);
            m_state.leaderboards = new Leaderboard[m_leaderboards.Count];
            m_leaderboards.Values.CopyTo(m_state.leaderboards, 0);

            if (m_providerInitialized)
                m_state.providerStates[m_providerName] = m_provider.GetState();

            return m_state;
        }

        /// <summary>
        /// Before the provider is initialized this does nothing and does not invoke the callback;
        /// AuthenticateWithScreen would otherwise report "not initialized".
        /// </summary>
        public void Authenticate(Action<string> onAuthenticated)
        {
            if (!m_providerInitialized)
                return;

            AuthenticateWithScreen(ShowUIScreen.None, onAuthenticated);
        }

        public void ShowAchievementsUI()
        {
            m_provider?.ShowAchievementsUI();
        }

        public void ShowLeaderboardUI()
        {
            m_provider?.ShowLeaderboardUI();
        }

        public IAchievement GetAchivement(string achievementID)
        {
            if (!m_initialized)
                return null;
            return GetAchivementInt(achievementID);
        }

        /// <summary>
        /// Adds raw progress to currentValue and, when the target is above zero, converts it to a
        /// percentage of value. Example: value 50 and progress 5 add 5*100/50 = 10 percent; at 95
        /// percent the result would be 105, which is clamped to 100. Once achieved (99.99 or more),
        /// the percentage stops changing while currentValue keeps growing. Non-positive progress
        /// and unknown IDs are ignored.
        /// </summary>
        public void AddAchievementProgress(string id, float progress)
        {
            if (!m_initialized)
                return;

            if (progress <= 0)
                return;

            Achievement ach = GetAchivementInt(id);
            if (ach == null)
                return;

            ach.currentValue += progress;
            if (!ach.achieved && ach.value > 0)
            {
                ach.percentCompleted += progress * 100 / ach.value;
                if (ach.percentCompleted > 100 || ach.achieved)
                    ach.percentCompleted = 100;
            }

            Submit(ach);
        }

        /// <summary>
        /// Records the score locally first, then queues the upload; non-positive scores and unknown
        /// IDs are ignored. The submission is deferred to Update, so nothing is sent until the
        /// provider has loaded leaderboards.
        /// </summary>
        public void SetLeaderboardScore(string id, long score)
        {
            if (!m_initialized)
                return;

            if (score <= 0)
                return;

            Leaderboard ld = GetLeaderboard(id);
            if (ld == null)
                return;

            ld.SetValue(score);

            if (m_providerInitialized)
                m_leaderboardSubmissions.Add(() =>
                {
                    m_provider.SubmitLeaderboard(id, score, (error) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            LOG.Error("SetLeaderboardScore: " + error);
                            return;
                        }

                        // Marks the board uploaded only if no higher score was set between queuing
                        // and this callback. For example, if 100 is sent and 150 is set meanwhile,
                        // the success for 100 leaves the board pending for the request that
                        // carries 150.
                        if (ld.value == score)
                        {
                            ld.SetUploaded();
                        }
                    });
                });
        }

        public IAchievement[] GetAchivements()
        {
            if (!m_initialized)
                return null;
            return m_achievements.Values.Select(ach => ach as IAchievement).ToArray();
        }

        public Leaderboard[] GetLeaderboards()
        {
            if (!m_initialized)
                return null;
            Leaderboard[] array = new Leaderboard[m_leaderboards.Count];
            m_leaderboards.Values.CopyTo(array, 0);
            return array;
        }

        public Leaderboard GetLeaderboard(string leaderboardID)
        {
            if (!m_initialized)
                return null;

            if (string.IsNullOrEmpty(leaderboardID))
                return null;
            Leaderboard leaderboard = null;
            if (!m_leaderboards.TryGetValue(leaderboardID, out leaderboard))
                return null;
            return leaderboard;
        }

        /// <summary>
        /// Gives the provider its tick, then drains each queue. Each queue is copied and cleared
        /// before its closures run, so anything queued while they run waits for the next Update
        /// instead of being lost or run twice. Achievement uploads wait for m_hasAchievements and
        /// leaderboard uploads wait for m_hasLeaderboards; only the provider load callbacks set
        /// these flags.
        /// </summary>
        public void Update()
        {
            if (!m_initialized)
                return;

            m_provider?.Update();

            if (m_hasAchievements && m_achievementSubmissions.Count > 0)
            {
                Action[] requests = m_achievementSubmissions.ToArray();
                m_achievementSubmissions.Clear();
                requests.ForEach((s) => s());
            }

            if (m_hasLeaderboards && m_leaderboardSubmissions.Count > 0)
            {
                Action[] requests = m_leaderboardSubmissions.ToArray();
                m_leaderboardSubmissions.Clear();
                requests.ForEach((s) => s());
            }
        }

        /// <summary>
        /// Remembers which screen to show once the user is signed in. If the user is already
        /// authenticated, it reloads data and shows the screen at once, and onAuthenticated is not
        /// invoked on that path.
        /// </summary>
        private void AuthenticateWithScreen(ShowUIScreen screen, Action<string> onAuthenticated = null)
        {
            if (!m_providerInitialized)
            {
                onAuthenticated?.Invoke("not initialized");
                return;
            }

            try
            {
                m_showUIScreenOnAuthenticate = screen;
                if (!m_provider.authenticated)
                {
                    m_provider.Authenticate(error =>
                    {
                        OnAuthenticated(error);
                        onAuthenticated?.Invoke(error);
                    });
                }
                else
                {
                    RequestAchievementsAndLeaderboards();
                    ShowAuthenticateScreen();
                }
            }
            catch (Exception ex)
            {
                LOG.Exception("Social", ex);
            }
        }

        /// <summary>
        /// On error nothing is loaded, so the load flags keep whatever value they had and queued
        /// uploads keep waiting unless an earlier load already succeeded.
        /// </summary>
        private void OnAuthenticated(string error)
        {
            if (!string.IsNullOrEmpty(error))
            {
                LOG.Error("Failed to authenticate user. error=" + error);
                return;
            }

            LOG.Log("onAuthenticated, checking achievements");

            ShowAuthenticateScreen();

            RequestAchievementsAndLeaderboards();
        }

        /// <summary>
        /// Merges provider data into the local mirrors without lowering anything: percentages and
        /// current values only rise, and titles and descriptions are copied only when the provider
        /// supplies them. Achievement uploads are unblocked only after a load without error, while
        /// any leaderboard callback unblocks leaderboard uploads, whether or not it succeeded.
        /// </summary>
        private void RequestAchievementsAndLeaderboards()
        {
            if (!m_providerInitialized)
                return;

            m_provider.LoadAchievements(m_achievements.Keys.ToArray(), (IAchievement[] achievements, string err) =>
            {
                if (!string.IsNullOrEmpty(err))
                {
                    LOG.Error(err);
                    return;
                }

                foreach (IAchievement ach in achievements)
                {
                    Achievement stateAch = GetAchivementInt(ach.gameID);
                    if (stateAch != null)
                    {
                        if (stateAch.percentCompleted < ach.percentCompleted)
                            stateAch.percentCompleted = ach.percentCompleted;
                        if (stateAch.currentValue < ach.currentValue)
                            stateAch.currentValue = ach.currentValue;
                        if (!String.IsNullOrEmpty(ach.title))
                            stateAch.title = ach.title;
                        if (!String.IsNullOrEmpty(ach.description))
                            stateAch.description = ach.description;
                    }
                }
                m_hasAchievements = true;
            });

            foreach (var p in m_leaderboards)
            {
                Leaderboard board = p.Value;
                // board is declared inside the loop, so each callback captures its own board
                // rather than the last one.
                m_provider.LoadLeaderboard(board.gameID, (ILeaderboard il, string error) =>
                {
                    // The result is used only when it belongs to this board and to the signed-in
                    // player; other entries and errors leave the local board untouched.
                    if (il != null && il.gameID == board.gameID && il.userID == m_provider.profile.id && String.IsNullOrEmpty(error))
                    {
                        board.SetServerValue(il.value);

                        board.platformSpecificID = il.platformSpecificID;

                        // SetServerValue clears uploaded when the server holds less than the local
                        // score, so the local score is queued again.
                        if (!board.uploaded)
                        {
                            SetLeaderboardScore(board.gameID, board.value);
                        }
                    }
                    m_hasLeaderboards = true;
                });
            }
        }

        /// <summary>
        /// Shows the pending screen once and then resets it, so a later authentication does not
        /// reopen it.
        /// </summary>
        private void ShowAuthenticateScreen()
        {
            switch (m_showUIScreenOnAuthenticate)
            {
                case ShowUIScreen.Achievements:
                    m_provider?.ShowAchievementsUI();
                    break;
                case ShowUIScreen.Leaderboard:
                    m_provider?.ShowLeaderboardUI();
                    break;
            }
            m_showUIScreenOnAuthenticate = ShowUIScreen.None;
        }

        /// <summary>
        /// Entries with a zero target value are never uploaded. The closure captures the
        /// Achievement object, so it sends the percentage and current value as they stand when
        /// Update runs it, not as they were when it was queued.
        /// </summary>
        private void Submit(Achievement a)
        {
            if (a.value == 0)
                return;

            if (m_providerInitialized)
                m_achievementSubmissions.Add(() =>
                {
                    m_provider.SubmitAchievement(a.gameID, a.percentCompletedProvider, a.currentValue, (error) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            LOG.Error("Submit achievement: " + error);
                        }
                    });
                });
        }

        private Achievement GetAchivementInt(string id)
        {
            if (String.IsNullOrEmpty(id))
                return null;
            Achievement ach;
            m_achievements.TryGetValue(id, out ach);
            return ach;
        }

        /// <summary>
        /// Only id, percentCompleted and currentValue are data members; Init rebuilds every other
        /// property from configuration.
        /// </summary>
        [DataContract]
        class Achievement : IAchievement, IAchievementParams
        {
            [DataMember]
            public string id { get; set; }
            [DataMember]
            public double percentCompleted { get; set; }
            [DataMember]
            public double currentValue { get; set; }
             public string gameID
            {
                get { return id; }
                set { id = value; }
            }

            public string platformID { get; set; }
            public double value { get; set; }
            public AchievementStatType statType { get; set; }
            public string statID { get; set; }
            public string title { get; set; }
            public string description { get; set; }

            /// <summary>
            /// Uses 99.99 rather than 100 so that percentages built from fractional steps still
            /// count; for example, three steps of 33.333 reach 99.999 and count as achieved.
            /// </summary>
            public bool achieved
            {
                get { return percentCompleted >= 99.99; }
            }

            public double percentCompletedProvider
            {
                // Rounds an achieved entry up to exactly 100 for the provider, so 99.995 is sent
                // as 100.
                get { return achieved ? 100.0f : percentCompleted; }
            }
        }

        /// <summary>
        /// Local copy of one leaderboard: id and value are its persisted data, and uploaded tracks
        /// whether the provider already holds value.
        /// </summary>
        [DataContract]
        public class Leaderboard : ILeaderboard, ILeaderboardParams
        {
            private bool m_cumulative;

            [DataMember]
            public string id { get; private set; }
            [DataMember]
            public long value { get; private set; }
            public string gameID
            {
                get { return id; }
                set { id = value; }
            }

            public string platformID { get; private set; }

            public string userID { get; private set; }
            public object platformSpecificID { get; set; }
            public string title
            {
                get { return leaderboard.title; }
            }
            public string description
            {
                get { return leaderboard.description; }
            }

            /// <summary>
            /// The configuration this board was built from; title and description are read through
            /// it.
            /// </summary>
            public ILeaderboardParams leaderboard { get; private set; }

            public bool uploaded { get; private set; }

            Leaderboard() { }

            /// <summary>
            /// A new board starts at 0 with uploaded set to true, since there is nothing yet to
            /// send.
            /// </summary>
            public Leaderboard(ILeaderboardParams l)
            {
                leaderboard = l;
                gameID = l.gameID;
                platformID = l.platformID;
                uploaded = true;
            }

            /// <summary>
            /// The server value is adopted only when it is at least the local one. Example: with a
            /// local 150, a server 120 keeps 150 and marks it for upload, while a server 200
            /// replaces it and marks it uploaded.
            /// </summary>
            internal void SetServerValue(long value)
            {
                if (value < this.value)
                {
                    uploaded = false;
                    return;
                }

                this.value = value;
                uploaded = true;
            }

            /// <summary>
            /// Non-positive values are ignored. A cumulative board adds each value; otherwise only
            /// a higher score replaces the current one, so 120 followed by 100 keeps 120, and a
            /// later 150 stores 150. Each change clears uploaded.
            /// </summary>
            internal void SetValue(long value)
            {
                if (value <= 0)
                {
                    return;
                }

                if (m_cumulative)
                {
                    this.value += value;
                    uploaded = false;
                }
                else
                {
                    if (value <= this.value)
                    {
                        return;
                    }
                    this.value = value;
                    uploaded = false;
                }
            }

            /// <summary>
            /// Unlike SetValue, this can lower the score. A reset to 0 counts as uploaded, and any
            /// positive value as pending.
            /// </summary>
            internal void Reset(long value)
            {
                if (value < 0)
                {
                    return;
                }

                this.value = value;
                this.uploaded = (this.value == 0);
            }

            internal void SetUploaded()
            {
                uploaded = true;
            }
        }

        /// <summary>
        /// Stores scores per leaderboard ID. GetScore returns -1 for a missing or empty ID, and
        /// GetScores returns a copy.
        /// </summary>
        [DataContract]
        class UserProfile : IUserProfile
        {
            [DataMember]
            private Dictionary<string, long> scores = new Dictionary<string, long>();

            [DataMember]
            public string id { get; set; }
            [DataMember]
            public string name { get; set; }

            public long GetScore(string leaderboardID)
            {
                if (String.IsNullOrEmpty(leaderboardID))
                    return -1;
                long s;
                if (!scores.TryGetValue(leaderboardID, out s))
                    return -1;
                return s;
            }

            public Dictionary<string, long> GetScores()
            {
                return new Dictionary<string, long>(scores);
            }

            public void SetScore(string id, long value)
            {
                if (!String.IsNullOrEmpty(id))
                    scores[id] = value;
            }
        }

        enum ShowUIScreen
        {
            None = 0,
            Achievements = 1,
            Leaderboard = 2
        }

        /// <summary>
        /// Keyed by gameID; entries are added only in Init.
        /// </summary>
        Dictionary<string, Achievement> m_achievements = new Dictionary<string, Achievement>();
        Dictionary<string, Leaderboard> m_leaderboards = new Dictionary<string, Leaderboard>();
        /// <summary>
        /// Queued provider calls, which Update runs and clears.
        /// </summary>
        List<Action> m_achievementSubmissions = new List<Action>();
        List<Action> m_leaderboardSubmissions = new List<Action>();
        List<UserProfile> m_savedFriends = new List<UserProfile>();
        ShowUIScreen m_showUIScreenOnAuthenticate = ShowUIScreen.None;
        ISocialProvider m_provider;
        string m_providerName;
        State m_state;
        /// <summary>
        /// Set by the first successful achievement load and by the first leaderboard load callback;
        /// they gate the queues in Update.
        /// </summary>
        bool m_hasAchievements;
        bool m_hasLeaderboards;

        private class State
        {
            public Achievement[] achievements;
            public Leaderboard[] leaderboards;
            /// <summary>
            /// Provider state keyed by provider name, filled by GetState and read back in Init.
            /// </summary>
            public Dictionary<string, object> providerStates = new Dictionary<string, object>();
        }

        bool m_initialized;
        bool m_providerInitialized;
    }
}
