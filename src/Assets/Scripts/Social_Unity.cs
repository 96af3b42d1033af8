/*
 * Implements the social provider through Unity's Social API. Init stores the achievement and
 * leaderboard params and wraps the local user as the profile. Each call maps game IDs to platform
 * IDs through those params, and achievement and leaderboard results are rebuilt from Unity's data
 * on every load. Every asynchronous Unity callback is handed to ThreadHelper.RunOnGameThread
 * before the caller's handler runs. Init must run before any call that reads the params or the
 * profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;
using s = UnityEngine.Social;
using pellavel.unity;

namespace pellavel.social
{
    public class Social_Unity : ISocialProvider
    {
        /// <summary>
        /// A snapshot of one achievement. Only the percentage is stored, and currentValue is
        /// derived from it.
        /// </summary>
        private class Achievement : IAchievement, IAchievementParams
        {
            IAchievementParams m_params;
            
            public Achievement(IAchievementParams param, double completed)
            {
                m_params = param;
                percentCompleted = completed;
            }

            //IAchievement
            public bool achieved
            {
                get { return percentCompleted >= 100; }
            }

            public string gameID
            {
                get { return m_params.gameID; }
            }

            public string platformID
            {
                get { return m_params.platformID; }
            }

            public double percentCompleted
            {
                get;
                private set;
            }

            public double currentValue
            {
                // For example, 40 percent of a value of 50 gives 20.
                get { return percentCompleted * value / 100.0; }
            }

            public double value
            {
                get { return m_params.value; }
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
        /// A read-only snapshot of the local user's score, with no platform handle.
        /// </summary>
        private class Leaderboard : ILeaderboard, ILeaderboardParams
        {
            ILeaderboardParams m_params;

            public Leaderboard(string userID, Int64 value, ILeaderboardParams param)
            {
                this.userID = userID;
                this.value = value;

                m_params = param;
            }

            public string gameID { get { return m_params.gameID; } }

            public string platformID { get { return m_params.platformID; } }

            public string userID
            {
                get;
                private set;
            }
            
            public Int64 value
            {
                get;
                private set;
            }

            public Object platformSpecificID { get { return null; } }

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
        /// Wraps a Unity user profile, forwarding its id, name and image, and adds a score cache
        /// per leaderboard.
        /// </summary>
        public class UserProfile : IUserProfile
        {
            UnityEngine.SocialPlatforms.IUserProfile m_profile;
            Dictionary<string, Int64> m_leaderboards = new Dictionary<string, long>();
            
            public UserProfile(UnityEngine.SocialPlatforms.IUserProfile p)
            {
                m_profile = p;
            }

            //IUserProfile
            public string id
            {
                get { return m_profile.id; }
            }

            public string name {
                get { return m_profile.userName; }
            }

            public UnityEngine.Texture2D image
            {
                get { return m_profile.image; }
            }

            public Int64 GetScore(string leaderboardID)
            {
                Int64 ret;
                // -1 means no cached score; SetScore rejects negatives, so -1 is never stored.
                if (!m_leaderboards.TryGetValue(leaderboardID, out ret))
                    return -1;

                return ret;
            }

            public Dictionary<string, Int64> GetScores()
            {
                return new Dictionary<string, Int64>(m_leaderboards);
            }

            internal void SetScore(string leaderboardID, Int64 score)
            {
                if (!string.IsNullOrEmpty(leaderboardID) && score >= 0)
                    m_leaderboards[leaderboardID] = score;
            }
        }

        IAchievementParams[] m_achievementParams;
        ILeaderboardParams[] m_leaderboardParams;

        IUserProfile[] m_friends = new IUserProfile[0];

        public bool authenticated
        {
            get { return s.localUser.authenticated; }
        }

        public IUserProfile profile
        {
            get;
            private set;
        }

        public IUserProfile[] friends
        {
            get { return m_friends; }
        }

        public virtual void Init(IAchievementParams[] achievements, ILeaderboardParams[] leaderboardParams, object param, object state)
        {
            m_achievementParams = achievements;
            m_leaderboardParams = leaderboardParams;
            // The profile wraps the local user object, so its id reads whatever that user reports
            // at the time.
            profile = new UserProfile(s.localUser);
        }

        public void Flush() { }

        public object GetState()
        {
            return null;
        }

        public void Update() { }

        /// <summary>
        /// Skips Unity's authentication when the user is already signed in. Otherwise the handler
        /// receives null on success or "unknown error".
        /// </summary>
        public void Authenticate(Action<string> handler)
        {
            if (authenticated)
            {
                handler?.Invoke(null);
                return;
            }

            s.localUser.Authenticate(success =>
            {
                ThreadHelper.RunOnGameThread(() => handler?.Invoke(success ? null : "unknown error"));
            });
        }

        public void LoadFriends(Action<string> handler) { }

        /// <summary>
        /// All achievements are loaded, and each is kept only if its Unity ID matches a param's
        /// platform ID and that param's game ID was requested. Unmatched achievements are dropped
        /// without an error.
        /// </summary>
        public void LoadAchievements(string[] ids, Action<IAchievement[], string> handler)
        {
            if(ids == null || ids.Length == 0 || handler == null)
            {
                handler?.Invoke(null, "invalid params");
                return;
            }

            s.LoadAchievements(achievements =>
            {
                ThreadHelper.RunOnGameThread(() => {
                    if (achievements == null)
                    {
                        handler.Invoke(null, "unknown error");
                        return;
                    }

                    List<string> tmpIds = new List<string>(ids);
                    List<Achievement> result = new List<Achievement>(achievements.Length);

                    foreach (var ia in achievements)
                    {
                        var iap = m_achievementParams.FirstOrDefault(app => app.platformID == ia.id);
                        if (iap != null && tmpIds.Contains(iap.gameID))
                        {
                            // The percentage passes through a float, so it carries only float
                            // precision.
                            result.Add(new Achievement(iap, (float)ia.percentCompleted));
                        }
                    }

                    handler.Invoke(result.ToArray(), null);
                });
            });
        }

        /// <summary>
        /// Loads only the local user's all-time score for the leaderboard whose params match the
        /// game ID.
        /// </summary>
        public void LoadLeaderboard(string id, Action<ILeaderboard, string> handler)
        {
            if (string.IsNullOrEmpty(id) || handler == null)
            {
                handler?.Invoke(null, "invalid params");
                return;
            }

            var para = m_leaderboardParams.FirstOrDefault(lpp => lpp.gameID == id);
            if (para == null)
            {
                handler?.Invoke(null, "invalid params");
                return;
            }

            var ld = s.CreateLeaderboard();

            ld.id = para.platformID;
            ld.timeScope = TimeScope.AllTime;

            ld.SetUserFilter(new string[] { profile.id });
            ld.LoadScores(success =>
            {
                ThreadHelper.RunOnGameThread(() => {
                    
                    if(!success)
                    {
                        handler.Invoke(null, "unable to load");
                        return;
                    }

                    // The player's score is also cached in the profile under the game ID. A
                    // successful load without a player entry reports "no score" with a null
                    // leaderboard.
                    Leaderboard leaderboard = null;
                    // get local user high score and put it in the cache
                    if (ld.scores != null)
                    {
                        string localUserId = profile.id;
                        foreach (var score in ld.scores)
                        {
                            if (score.userID == localUserId)
                            {
                                leaderboard = new Leaderboard(score.userID, score.value, para);
                                (profile as UserProfile)?.SetScore(id, score.value);
                                break;
                            }
                        }
                    }
                    
                    handler.Invoke(leaderboard, leaderboard == null ? "no score" : null);
                });
            });
        }

        /// <summary>
        /// Looks up the platform ID and reports the percentage straight to Unity; nothing is cached
        /// locally.
        /// </summary>
        public void SubmitAchievement(string id, double percent, double currentValue, Action<string> handler)
        {
            var achParams = m_achievementParams.FirstOrDefault(app => app.gameID == id);
            if(achParams == null)
            {
                handler?.Invoke("SubmitAchievement: id=" + id + " not found");
                return;
            }
            s.ReportProgress(achParams.platformID, percent, success =>
            {
                ThreadHelper.RunOnGameThread(() => handler?.Invoke(success ? null : $"SubmitAchievement: id={id} percent={percent} error=unknown"));
            });
        }
        
        
        /// <summary>
        /// Maps the game ID to the platform ID and reports the score. The handler receives null on
        /// success.
        /// </summary>
        public void SubmitLeaderboard(string id, Int64 value, Action<string> handler)
        {
            var leaderboardParams = m_leaderboardParams.FirstOrDefault(lpp => lpp.gameID == id);

            if(leaderboardParams == null)
            {
                handler?.Invoke("SubmitLeaderboard: id=" + id + " not found");
                return;
            }

            s.ReportScore(value, leaderboardParams.platformID, success =>
            {
                ThreadHelper.RunOnGameThread(() => handler?.Invoke(success ? null : $"SubmitLeaderboard: id={id} value={value} error=unknown"));
            });
        }

        public void ShowAchievementsUI()
        {
            s.ShowAchievementsUI();
        }

        public void ShowLeaderboardUI()
        {
            s.ShowLeaderboardUI();
        }

        /// <summary>
        /// Collects the friend IDs followed by the profile's ID, so the result has one more element
        /// than the friends list.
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
