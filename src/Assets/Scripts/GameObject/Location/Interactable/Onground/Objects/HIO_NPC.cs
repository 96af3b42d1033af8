/*
 * An NPC that tracks dialog availability and shows a world-space quest sign while it needs to be
 * talked to. Game events store the dialog sender id, set the need-to-talk flag, and turn the NPC
 * back to its initial facing when a dialog ends. Interacting clears the flag, hides UI, and sends
 * M2M_StartDialog with the hero, sender, icon path and this loid. Update turns the NPC toward a
 * requested direction over several frames when turning is enabled. The sign stays hidden while the
 * NPC is selected or inactive.
 */
using rpg.ui;
using UnityEngine;
using pellavel.unity;

namespace rpg.gameobject
{
    public class HIO_NPC : HeroInteractionObject
    {
        [SerializeField]
        string _NPCIcon = null;

        [SerializeField]
        bool _Turn = true;

        public bool needInteraction { get; private set; }

        /// <summary>
        /// Node id from the last M2A_DialogAvailable event, sent as senderID when a dialog starts.
        /// It stays null until such an event arrives.
        /// </summary>
        string m_senderID;

        /// <summary>
        /// The facing captured at Init, which the NPC turns back to when a dialog ends.
        /// </summary>
        Vector3 m_forwardDirection;
        Vector3 m_faceTo;
        bool m_onFaceTo;

        RectTransform m_questUI;

        protected override void Init()
        {
            base.Init();

            m_forwardDirection = transform.forward;
            // The sign may be null, and every later use checks for that.
            m_questUI = ObjectCreator.CreateNewQuestSign();

            if (m_questUI)
            {
                m_questUI.Set(uiPoint);
                m_questUI.forward = Vector3.forward;
                InitWorldUI(m_questUI, 1);
                // Starts hidden; UpdateQuestUI then decides whether to show it.
                m_questUI.gameObject.SetActive(false);
                UpdateQuestUI();
            }
        }

        protected override void OnGameEvent(game.IEvent e)
        {
            switch (e.eventType)
            {
                case game.QHEventType.M2A_DialogAvailable:
                    {
                        var eData = e.As<game.QHEvents.DialogAvailableParams>();
                        m_senderID = eData.nodeID;

                        break;
                    }
                case game.QHEventType.M2A_DialogNeedTalk:
                    {
                        // The event data is cast straight to bool, so this event must carry a
                        // bool.
                        needInteraction = (bool)e.data;
                        UpdateQuestUI();

                        break;
                    }
                case game.QHEventType.M2A_DialogEnd:
                    {
                        Face(m_forwardDirection);
                        break;
                    }
            }

            base.OnGameEvent(e);
        }

        /// <summary>
        /// Only records the target direction; Update does the turning. With _Turn off, nothing
        /// happens.
        /// </summary>
        public void Face(Vector3 dir)
        {
            if (_Turn)
            {
                m_faceTo = dir;
                m_onFaceTo = true;
            }
        }

        protected override void OnInteraction(string actorID)
        {
            base.OnInteraction(actorID);

            needInteraction = false;
            UpdateQuestUI();

            ShowUI(false);
            // The icon is sent as a path under UI/Icons/.
            game.QHEvents.SendM2M_StartDialog(new game.QHEvents.StartDialogParams()
            {
                heroID = actorID,
                senderID = m_senderID,
                npcIcon = "UI/Icons/" + _NPCIcon,
                npcID = loid,
            });
        }

        public override void SelectForInteraction(bool select)
        {
            base.SelectForInteraction(select);
            UpdateQuestUI();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateQuestUI();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_questUI)
            {
                m_questUI.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            if (m_onFaceTo)
            {
                // Turns at up to 8 radians per second of game time without changing vector length,
                // and stops once the forward vector exactly equals the target. Example: a half
                // turn of about 3.14 radians takes roughly 0.4 seconds.
                var dir = Vector3.RotateTowards(transform.forward, m_faceTo, 8f * pellavel.GameTime.gameDeltaTime, 0f);
                transform.forward = dir;
                if (dir == m_faceTo)
                    m_onFaceTo = false;
            }

            UpdateDebugInfo();
        }

        void UpdateQuestUI()
        {
            if (!m_questUI)
                return;

            if (selected)
            {
                m_questUI.gameObject.SetActive(false);
                return;
            }

            // The sign shows only when talk is needed and the NPC itself is active.
            m_questUI.gameObject.SetActive(needInteraction && gameObject.activeSelf);
        }

        void UpdateDebugInfo()
        {
        }
    }
}
