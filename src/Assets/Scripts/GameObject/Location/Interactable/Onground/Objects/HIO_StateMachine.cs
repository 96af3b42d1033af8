/*
 * Maps named states to UnityEvents. Init reads the current state name from the behavior as an
 * Interactable_StateMachine and fires that state's _Init actions. Each M2A_SMStateSet event with a
 * new name stores it and fires that state's _Set actions. A name with no matching entry only
 * updates the current name.
 */
using rpg.game;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace rpg.gameobject
{
    public class HIO_StateMachine : HeroInteractionObject
    {
        [System.Serializable]
        class State
        {
            public string _Name;
            public UnityEvent _Set;
            public UnityEvent _Init;
        }

        [SerializeField] State[] _States = null;
        [SerializeField] string _InitialState = null;        

        string m_currentState;

        protected override void Init()
        {
            base.Init();

            // The behavior must be an Interactable_StateMachine, or this cast gives null.
            m_currentState = (behavior as rpg.location.Interactable_StateMachine).state;
            var state = GetState(m_currentState);
            if (state != null)
            {
                state._Init.Invoke();
            }
        }

        protected override void OnGameEvent(IEvent e)
        {
            switch (e.eventType)
            {
                case QHEventType.M2A_SMStateSet:
                    {
                        var s = e.asString;
                        // A repeated state name returns early, which also skips base OnGameEvent
                        // for that event.
                        if (m_currentState == s)
                            return;

                        m_currentState = s;
                        var state = GetState(s);
                        if (state != null)
                        {
                            state._Set.Invoke();
                        }
                        break;
                    }
            }

            base.OnGameEvent(e);
        }

        State GetState(string stateName)
        {
            if (_States == null)
                return null;

            // The first entry with a matching name wins if names repeat; an unknown name gives
            // null.
            return _States.FirstOrDefault(s => s._Name == stateName);
        }
    }
}
