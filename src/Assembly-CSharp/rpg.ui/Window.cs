/*
 * Base UI window that handles opening and closing. OpenWindow scrolls to the top, remembers the
 * current selection, selects _SelectOnOpen and refreshes the control info panel. It then runs
 * OnOpenWindow, _OpenActions and AfterOpenWindow before setting open and raising onOpen.
 * CloseWindow hides the panel, runs OnCloseWindow, clears open, fires _CloseActions, saves
 * lastSelected and restores the earlier selection before onClose and AfterCloseWindow.
 * ManualUpdate must be called by the owner each frame and does nothing while the window is closed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace rpg.ui
{
    public class Window : MonoBehaviour
    {
        [SerializeField] private Selectable         _SelectOnOpen;
        [SerializeField] private float        _AutoScrollUp   = 0.2f;
        [SerializeField] private float        _AutoScrollDown = 0.8f;
        [SerializeField] private UnityEngine.Events.UnityEvent         _OpenActions;
        [SerializeField] private UnityEngine.Events.UnityEvent         _CloseActions;
        [SerializeField] private ControlInfo.ControlType[]  _ControlInfos;
        [SerializeField] private ScrollRect   _VerticalScroll;
        [SerializeField] private ScrollRect   _AutoScroll;

        private GameObject                          m_prevSelection;
        private ControlInfo.ControlType[]           m_controlInfos;
        private AutoScroll                          m_autoscroll;
        public bool                                 open { get; private set; }
        public System.Action<Window>                onOpen;
        public System.Action<Window>                onClose;
        public GameObject                           lastSelected { get; set; }
        protected ControlInfoPanel                  controlInfoPanel { get; set; }


        protected virtual void Awake()
        {
            // Starts from the inspector list; SetControlInfos can replace it at runtime, taking
            // effect on the next UpdateControlInfoPanel.
            m_controlInfos = _ControlInfos;

            if(_AutoScroll)
            {
                m_autoscroll = new AutoScroll();
                m_autoscroll.Init(_AutoScroll, _AutoScrollUp, _AutoScrollDown, true);
            }
        }

        public virtual void SetControlInfoPanel(ControlInfoPanel controlInfo)
        {
            controlInfoPanel = controlInfo;
        }

        public void SetControlInfos(ControlInfo.ControlType[] controlInfos)
        {
            m_controlInfos = controlInfos;
        }

        public void UpdateControlInfoPanel()
        {
            if (controlInfoPanel)
                controlInfoPanel.UpdateInfos(m_controlInfos);
        }

        public void OpenWindow()
        {
            // Repeated calls are ignored, so m_prevSelection isn't overwritten by the window's own
            // selection.
            if (open)
                return;

            // In a ScrollRect, a normalized position of 1.0 is the top.
            if (_VerticalScroll) _VerticalScroll.verticalNormalizedPosition = 1.0f;
            if (_AutoScroll) _AutoScroll.verticalNormalizedPosition = 1.0f;

            // Captured before _SelectOnOpen takes focus, so it can be restored on close.
            m_prevSelection = UI.selectedOrDealyedGameObject;

            if (_SelectOnOpen)
                UI.Select(_SelectOnOpen);

            UpdateControlInfoPanel();
            // open is still false during OnOpenWindow, _OpenActions and AfterOpenWindow.
            OnOpenWindow();
            _OpenActions.Invoke();
            AfterOpenWindow(); 

            open = true;
            onOpen?.Invoke(this);
        }

        public void CloseWindow()
        {
            if (!open)
                return;

            if(controlInfoPanel)
                controlInfoPanel.gameObject.SetActive(false);

            OnCloseWindow();

            // OnCloseWindow still sees open as true; _CloseActions, onClose and AfterCloseWindow
            // see false.
            open = false;
            _CloseActions.Invoke();
            // Saved before focus returns to the selection that was held when the window opened.
            lastSelected = UI.selectedGameObject;
            UI.Select(m_prevSelection);
            onClose?.Invoke(this);

            AfterCloseWindow();
        }

        public virtual bool OnCancel()
        {
            // Returns false unless a subclass overrides it.
            return false;
        }

        public virtual void ManualUpdate(float dt)
        {
            if (!open)
                return;

            m_autoscroll?.Update(dt);

            UI.UpdateScroll_Vertical(_VerticalScroll, dt);
        }

        protected virtual void OnOpenWindow() { }
        protected virtual void AfterOpenWindow() { }
        protected virtual void OnCloseWindow() { }
        protected virtual void AfterCloseWindow() { }
    }
}
