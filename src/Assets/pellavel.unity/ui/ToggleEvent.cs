/*
 * A Toggle that fires inspector actions when its visual selection state changes. It runs
 * _OnEnabledActions on Normal and _OnDisabledActions on Disabled, after the base transition has
 * run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace pellavel.unity.ui
{
    public class ToggleTransmitionEvents : UnityEngine.UI.Toggle
    {
        [SerializeField] private UnityEvent _OnEnabledActions = null;
        [SerializeField] private UnityEvent _OnDisabledActions = null;
		
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
            // Highlighted, pressed and selected states fire nothing. Normal is also re-entered
            // when hover or selection ends, so the enabled actions can fire many times.
            switch (state)
            {
                case SelectionState.Normal:
                    _OnEnabledActions.Invoke();
                    break;
                case SelectionState.Disabled:
                    _OnDisabledActions.Invoke();
                    break;
            }
        }
    }
}
