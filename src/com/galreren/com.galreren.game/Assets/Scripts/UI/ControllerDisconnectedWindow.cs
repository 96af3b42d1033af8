/*
 * Shows a prompt that waits for a controller to come back for one input set. Init stores the input
 * and the callback, and moves focus to a dummy button. Update attaches a joystick when one
 * reappears, waits two more frames, then calls the callback and destroys itself. OnDestroy
 * restores the earlier selection.
 */
using System;
using System.Linq;
using TMPro;
using pellavel.unity;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;

namespace rpg.ui {
  public class ControllerDisconnectedWindow : MonoBehaviour {

    public static bool isActive { get { return m_current != null; } }

    [SerializeField] private Text _PlayerName;
    [SerializeField] private Button _DummyButton;

    public static bool IsAnyControllerDisconnected() {
      return false;
    }

    /// <summary>
    /// A single-player input without a joystick is returned first. Otherwise this returns the first
    /// assigned couch player that has a controller mode but no joystick, or null when none is
    /// missing one.
    /// </summary>
    public static IInputActions GetControllerDisconnectedInputAction() {
      // Keyboard.
      if (!GameInput.singlePlayerInput.hasJoystick) return GameInput.singlePlayerInput;

      // Couch co-op.
      foreach (var i in GameInput.assignedPlayerInputs) {
        if (i != null && i.mode != InputActionsMode.NoController && !i.hasJoystick) {
          return i;
        }
      }
      return null;
    }

    public static void CreateWindow(Transform parent, Action onReconnected) {
    }

    public void Init(IInputActions inputActions, Action onSet) {
      m_inputActions = inputActions;
      m_onReconnected = onSet;

      m_selection = UI.selected;
      UI.Select(_DummyButton);

      Localization.LocalizeUI(gameObject);

      m_state = State.WaitForReconnection;

      // Player labels are 1-based, so index 0 shows the "player1" text.
      if (!App.isCouch) return;

      int index = GameInput.assignedPlayerInputs.IndexOf(m_inputActions);
      if (index != -1) {
        _PlayerName.text = Localization.GetUIText("player" + (index + 1));
      } else {
        _PlayerName.gameObject.SetActive(false);
      }
    }
    
    private void OnDestroy() {
      UI.Select(m_selection);
    }
    
    private void Update() {
      switch (m_state) {
        case State.WaitForReconnection:
          // Reconnection happens either when the same input gets its joystick back or when an
          // unassigned ready joystick is attached to it.
          if (m_inputActions.hasJoystick) {
            m_state = State.Reconnected;
          } else {
            var readyJoystick = GameInput.GetNotAssignedJoysticReadyToAssign();
            if (readyJoystick != null) {
              m_inputActions.AddJoystic(readyJoystick);
              m_state = State.Reconnected;
            }
          }
          break;

        case State.Reconnected:
          // The frame that enters Reconnected does not count down, so with m_waitFrames at 2 the
          // callback fires on the second Update after that frame.
          if ((--m_waitFrames) <= 0) {
            m_onReconnected?.Invoke();

            m_current = null;
            ObjectHelper.Destroy(this);
          }
          break;
      }
    }

    private IInputActions m_inputActions;
    private int m_waitFrames = 2;
    private Action m_onReconnected;
    private Selectable m_selection;

    private enum State {
      None,
      WaitForReconnection,
      Reconnected
    }
    private State m_state;

    private static ControllerDisconnectedWindow m_current;

  }

}
