/*
 * Shows one notification at a time and moves it through four stages. Show accepts data only while
 * the widget is hidden; it sets the text, picks an icon, fires the show event and sets the
 * animator's "display" flag. After that, ManualUpdate must be called each frame with the elapsed
 * time. It waits for the "NotificationOn" clip to finish, holds the message for DISPLAY_TIME, then
 * clears the flag and waits for "NotificationOff" before reporting hidden again. m_time is reset
 * at each stage change, so each stage measures only its own duration.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using pellavel;
using pellavel.unity;

namespace rpg.ui
{
    public class UINotification : MonoBehaviour
    {
        /// <summary>
        /// Hidden is the only state in which Show accepts new data.
        /// </summary>
        enum State { Show, Display, Hidding, Hidden }

        [SerializeField] private Text _Text;
        [SerializeField] private UnityEvent _ShowActions;
        [SerializeField] private UnityEvent _HideActions;
        [SerializeField] private RectTransform _DefaultIcon;
        [SerializeField] private RectTransform _TaskIcon;
        [SerializeField] private Animator _Animator;


        State m_state = State.Hidden;
        float m_time;
        /// <summary>
        /// Measured in the same units as the dt passed to ManualUpdate, and counted from the end of
        /// the show animation rather than from the call to Show.
        /// </summary>
        const float DISPLAY_TIME = 3;

        public bool hidden { get { return m_state == State.Hidden; } }

        public bool Show(NotificationData n)
        {
            // The return value tells the caller whether the notification was taken. Missing data,
            // empty text, an unset Text reference or a notification still on screen all give false
            // and change nothing.
            if (n == null || string.IsNullOrEmpty(n.text) || !_Text || !hidden)
                return false;

            _Text.text = n.text;
            // Both icons are hidden first, so an icon type that matches neither case below leaves
            // no icon visible.
            _DefaultIcon.gameObject.SetActive(false);
            _TaskIcon.gameObject.SetActive(false);

            switch (n.iconType)
            {
                case NotificationData.IconType.Default:
                    _DefaultIcon.gameObject.SetActive(true);
                    break;

                case NotificationData.IconType.Task:
                    _TaskIcon.gameObject.SetActive(true);
                    break;
            }

            _ShowActions.Invoke();
            _Animator.SetBool("display", true);
            m_state = State.Show;
            m_time = 0;

            return true;
        }

        public void ManualUpdate(float dt)
        {
            m_time += dt;

            switch (m_state)
            {
                case State.Show:
                    {
                        var state = _Animator.GetCurrentAnimatorStateInfo(0);
                        // The name check stops the stage from ending while the animator is still
                        // in the previous state after the flag changed. normalizedTime 1 marks the
                        // end of the clip's first pass.
                        if (state.IsName("NotificationOn") && state.normalizedTime >= 1)
                        {
                            m_state = State.Display;
                            m_time = 0;
                        }
                    }
                    break;

                case State.Display:
                    if (m_time >= DISPLAY_TIME)
                    {
                        _HideActions.Invoke();
                        _Animator.SetBool("display", false);
                        m_state = State.Hidding;
                        m_time = 0;
                    }
                    break;

                case State.Hidding:
                    {
                        var state = _Animator.GetCurrentAnimatorStateInfo(0);
                        // Hidden is reached only once the off clip has fully played, so a new Show
                        // is refused until the notification is visually gone.
                        if (state.IsName("NotificationOff") && state.normalizedTime >= 1)
                        {
                            m_state = State.Hidden;
                        }
                    }
                    break;
            }
        }
    }
}
