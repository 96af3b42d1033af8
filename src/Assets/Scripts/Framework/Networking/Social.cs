/*
 * Links game events to social-network achievements and leaderboards, and wraps a
 * pellavel.social.Social instance. Init loads the achievement and leaderboard assets, starts the
 * social library and authentication, then groups the achievement descriptions by type. InitEvents
 * subscribes to game events, and each handler turns its event into a type plus optional
 * parameters. ProgressAchievement matches that type and those parameters against the grouped
 * descriptions and adds one step of progress to each match. When a step moves an achievement from
 * incomplete to complete, onAchievementUnlocked is raised. Most public members do nothing until
 * Init has run.
 */
using System.Collections.Generic;
using System.Linq;
using rpg.game;
using rpg.gameitem;
using pellavel.social.unity;
using pellavel.social;
using UnityEngine;

namespace rpg
{
    /// <summary>
    /// Игровая библиотека достижений соцсети.
    /// </summary>
    public class Social
    {
        /// <summary>
        /// Game-side copy of one achievement: its id and its optional list of matching parameters.
        /// </summary>
        private class AchvData
        {
            public string id;
            public string[] param;
        }

        public event System.Action<string> onAchievementUnlocked;

        /// <summary>
        /// Achievements grouped by type, filled once in Init and only read afterwards.
        /// </summary>
        private Dictionary<Achievement.Type, List<AchvData>> m_achievements = new Dictionary<Achievement.Type, List<AchvData>>();

        private bool m_initialized;

        /// <summary>
        /// Shared result for types with no achievements, so callers can iterate without a null
        /// check; nothing here adds to it.
        /// </summary>
        private static readonly List<AchvData> EMPTY_ACHIEVEMENTS = new List<AchvData>();

        private pellavel.social.Social m_social;

        public pellavel.social.Social social { get { return m_social; } }


        /// <summary>
        /// Загрузить список достижений из ресурсов. В первую очередь для локальных достижений. Список достижений перед инициализацией нужен для того чтобы связать достижения с игровым ивентом.
        /// </summary>
        public static Achievement[] LoadAchievements()
        {
            return Resources.LoadAll<Achievement>("Social/Achievements");
        }

        /// <summary>
        /// Загрузить список лидербордов из ресурсов.
        /// </summary>
        private static Leaderboard[] LoadLeaderboards()
        {
            return Resources.LoadAll<Leaderboard>("Social/Leaderboards");
        }

        /// <summary>
        /// Инициализация соцсетей. Вызывать в начале игры. Завершение инициализации происходит после вызова колбэка onAuthenticated.
        /// </summary>
        /// <param name="param">Параметры для социальной библиотеки, зависят от платформы.</param>
        /// <param name="socialState">Состояние соцсетей, полученных с помощью GetState.</param>
        /// <param name="onAuthenticated">Колбэк, вызываемый после аутентификации. В случае ошибки error содержит сообщение, иначе <c>null</c>.</param>
        public void Init(object param, object socialState, System.Action<string> onAuthenticated)
        {
            // Later calls are ignored once initialization has finished.
            if (m_initialized) return;

            var achievements = LoadAchievements();
            var leaderboards = LoadLeaderboards();

            m_social = new pellavel.social.Social();
            m_social.Init(
                achievements,
                leaderboards,
                param, socialState);

            // Authentication starts before the type map is built; the callback reports its result,
            // and null means success.
            m_social.Authenticate(onAuthenticated);

            foreach (var achievement in achievements)
            {
                List<AchvData> l;
                if (!m_achievements.TryGetValue(achievement.achievementType, out l))
                {
                    l = new List<AchvData>(4);
                    m_achievements.Add(achievement.achievementType, l);
                }

                var data = new AchvData();
                data.id = achievement.gameID;
                // A stringParameter of "a,b" becomes ["a","b"]; an empty one becomes null, so that
                // achievement only matches progress calls that pass no parameters.
                data.param = string.IsNullOrEmpty(achievement.stringParameter) ? null : achievement.stringParameter.Split(',');
                l.Add(data);
            }

            // Set last, so the guards in the other methods stay closed until the map is complete.
            m_initialized = true;
        }

        public void Flush()
        {
            if (!m_initialized) return;
            m_social.Flush();
        }

        /// <summary>
        /// Подписаться на игровые события.
        /// </summary>
        public void InitEvents()
        {
            // Each lambda receives this instance as me, so the handlers run on this object.
            GameEvents.SubscribeForEvent(QHEventType.S2S_Dead, this, (me, e) => me.OnDead(e));
            GameEvents.SubscribeForEvent(QHEventType.M2A_Interacted, this, (me, e) => me.OnInteracted(e));
            GameEvents.SubscribeForEvent(QHEventType.M2A_OnSecretFound, this, (me, e) => me.OnSecret(e));
            GameEvents.SubscribeForEvent(QHEventType.M2A_OpenLocation, this, (me, e) => me.OnLocationOpen(e));
            GameEvents.SubscribeForEvent(QHEventType.M2A_LocationCompleted, this, (me, e) => me.OnLocationComplete(e));
            GameEvents.SubscribeForEvent(QHEventType.M2A_CompleteAchievement, this, (me, e) => me.OnCompleteAchievement(e));
        }

        /// <summary>
        /// Получить состояние соцсетей.
        /// </summary>
        public object GetState()
        {
            return m_social.GetState();
        }

        /// <summary>
        /// Получить интерфейс лидерборда.
        /// </summary>
        /// <param name="id">ID лидерборда.</param>
        public ILeaderboard GetLeaderboard(string id)
        {
            if (!m_initialized) return null;
            return m_social.GetLeaderboard(id);
        }

        /// <summary>
        /// Завершено ли достижение.
        /// </summary>
        /// <param name="id">ID достижения.</param>
        public bool IsAchievementComplete(string id)
        {
            if (!m_initialized) return false;

            var achievement = m_social.GetAchivement(id);
            return achievement != null && achievement.achieved;
        }

        /// <summary>
        /// Отослать результат выживания. Будет виден в таблице лидеров выживания.
        /// </summary>
        public void SendSurvivalScores(string leaderboardID, int score)
        {
            // Empty leaderboard ids and scores of zero or less are not sent.
            if (!m_initialized || string.IsNullOrEmpty(leaderboardID) || score <= 0) return;

            m_social.SetLeaderboardScore(leaderboardID, score);
        }

        /// <summary>
        /// Завершить достижение в режиме выживания.
        /// </summary>
        public void CompleteSurvivalAchievement(string achievementID)
        {
            // Same path as main-game achievements: one step of progress, not a forced completion.
            CompleteAchievement(achievementID);
        }

        /// <summary>
        /// Завершить достижение в основной игре.
        /// </summary>
        public void CompleteAchievement(string achievementID)
        {
            // An achievement that needs several steps needs several calls before it unlocks.
            ProgressAchievement(achievementID);
        }

        /// <summary>
        /// Обновление. Вызывать регулярно.
        /// </summary>
        public void Update()
        {
            m_social.Update();
        }

        private void OnDead(IEvent e)
        {
            // The damage type carried by the event picks which death and kill achievements
            // advance.
            var damageType = e.As<DamageType>();

            if (e.receiver == App.game.firstHeroID)
            { // геры умерли
                // Every HeroDeath achievement advances here, including ones with parameters,
                // unlike the parameterless overload, which skips those.
                this.GetAchievements(Achievement.Type.HeroDeath).ForEach(a => ProgressAchievement(a.id));
                
                switch (damageType)
                {
                    case DamageType.Poison: ProgressAchievement(Achievement.Type.HeroDeathPoison); break;
                    case DamageType.Fall: ProgressAchievement(Achievement.Type.HeroDeathFall); break;
                    case DamageType.Drown: ProgressAchievement(Achievement.Type.HeroDeathDrown); break;
                }
            }

            // The rest needs the location's game items, so off-location deaths only count for the
            // hero checks above.
            if (!App.game.onLocation) return;

            // сейчас только на локациях - игровая логика не должна быть пересоздана
            var gameItem = App.game.location.GetGameItem<GameItem>(e.receiver);
            if (!gameItem) return;

            // The killed item's itemID is the parameter, so only Kill achievements that list that
            // item advance.
            ProgressAchievement(Achievement.Type.Kill, gameItem.itemID);
            if (damageType == DamageType.Explosion)
            {
                ProgressAchievement(Achievement.Type.KillExplosion, gameItem.itemID);
                // Advances both the item-specific and the parameterless explosion-kill
                // achievements.
                ProgressAchievement(Achievement.Type.KillExplosion);
            }
        }
        private void OnInteracted(IEvent e)
        {
            var heroID = e.asString;
            // Only interactions by a local hero on a location count.
            if (!App.game.onLocation || !App.game.IsLocalHero(heroID)) return;

            var to = App.game.location.GetObject(e.receiver);
            if (to != null && to.gameItem)
                ProgressAchievement(Achievement.Type.Interact, to.gameItem.itemID);
        }
        private void OnSecret(IEvent e)
        {
            ProgressAchievement(Achievement.Type.FindSecret);
        }
        private void OnLocationOpen(IEvent e)
        {
            var levelID = e.asString;
            ProgressAchievement(Achievement.Type.OpenLocation, levelID);
        }
        private void OnLocationComplete(IEvent e)
        {
            var levelID = e.asString;
            var levelIDAndType = new List<string>(4);
            levelIDAndType.Add(levelID);
            // Random dungeon levels also pass "dungeon", so an achievement with that parameter
            // advances for any of them, alongside ones that list the level id.
            if (Game.IsRandomLevel(levelID) && Game.IsDungeonLevel(levelID))
            {
                levelIDAndType.Add("dungeon");
            }

            ProgressAchievement(Achievement.Type.CompleteLocation, levelIDAndType.ToArray());
        }
        private void OnCompleteAchievement(IEvent e)
        {
            var achievementID = e.asString;
            CompleteAchievement(achievementID);
        }
        private void OnBuyItem(IEvent e)
        {
            var itemBought = e.As<QHEvents.ItemBoughtParams>();
            if (itemBought != null)
                ProgressAchievement(Achievement.Type.Buy, itemBought.gameItem.itemID);
        }


        /// <summary>
        /// Wraps a single parameter in an array; null stays null and selects the parameterless
        /// achievements.
        /// </summary>
        private void ProgressAchievement(Achievement.Type type, string param = null)
        {
            ProgressAchievement(type, param != null ? new[] { param } : null);
        }

        private void ProgressAchievement(Achievement.Type type, string[] param)
        {
            // No parameters: only achievements with no parameter list advance.
            if (param == null)
            {
                foreach (var a in GetAchievements(type))
                    if (a.param == null || a.param.Length == 0)
                        ProgressAchievement(a.id);
            } else
            {
                // With parameters: an achievement advances when its list contains any of the given
                // values, e.g. ["lvl","dungeon"] matches an achievement whose list is ["dungeon"].
                foreach (var a in GetAchievements(type))
                    if (a.param != null && param.Any(p => a.param.Contains(p)))
                        ProgressAchievement(a.id);
            }
        }

        private void ProgressAchievement(string achievementID)
        {
            if (!m_initialized || string.IsNullOrEmpty(achievementID)) return;

            // The state before the step is saved so the unlock event fires only on the transition
            // to complete.
            var isComplete = IsAchievementComplete(achievementID);

            // Progress is still added to achievements that are already complete, but no event
            // follows.
            m_social.AddAchievementProgress(achievementID, 1);

            if (!isComplete && IsAchievementComplete(achievementID))
                onAchievementUnlocked?.Invoke(achievementID);
        }

        private List<AchvData> GetAchievements(Achievement.Type type)
        {
            // Unknown types get the shared empty list.
            if (!m_achievements.TryGetValue(type, out var a))
            {
                return EMPTY_ACHIEVEMENTS;
            }

            return a;
        }
    }
}
