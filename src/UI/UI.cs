/*
 * Keeps the UI selection on Unity's EventSystem. On a non-console platform with no gamepad, Select
 * defers the selection until a navigation or submit input; otherwise it selects at once. Each
 * immediate selection is applied again a couple of frames later. UI.Update has to run every frame
 * for the deferred and repeated selections to happen, and SetInput must supply the input actions
 * that deferred selection and scrolling read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pellavel;
using pellavel.unity;

namespace rpg.ui
{
    public static class UI
    {
        static int m_reselectFrame;
        static GameObject m_objectToSelect;
        static GameObject m_objectToDelayedSelect;

        /// <summary>
        /// True for mouse and keyboard play, where nothing should look selected until the player
        /// starts navigating.
        /// </summary>
        static bool delayedSelection { get { return !Platform.console && !GameInput.isGamepadPresent; } }

        public static Selectable selected
        {
            get
            {
                // Returns null when nothing is selected, and also when the selected object has no
                // Selectable.
                if (!EventSystem.current.currentSelectedGameObject)
                    return null;

                return EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
            }
        }

        public static GameObject selectedGameObject
        {
            get
            {
                return EventSystem.current.currentSelectedGameObject;
            }
        }

        public static GameObject selectedOrDealyedGameObject
        {
            get
            {
                // Falls back to the object still waiting for deferred selection when nothing is
                // currently selected.
                return EventSystem.current.currentSelectedGameObject ?? m_objectToDelayedSelect;
            }
        }

        public static int selectedFrameCount
        {
            get
            {
                // Number of frames since the last DoSelect.
                return Time.frameCount - m_reselectFrame;
            }
        }

        public static IInputActions input { get; private set; }

        public static void SetInput(IInputActions input)
        {
            UI.input = input;
        }
      
        public static void Select(Selectable s)
        {
            Select(s ? s.gameObject : null);
        }

        public static void Select(Transform t)
        {
            Select(t ? t.gameObject : null);
        }

        public static void Select(GameObject go)
        {
            if (!delayedSelection)
            {
                DoSelect(go);
                return;
            }

            // In deferred mode the current selection is cleared at once, and the target waits in
            // m_objectToDelayedSelect until Update applies it.
            ClearSelection();
            m_objectToDelayedSelect = go;
        }

        /// <summary>
        /// Skips the deferral and selects immediately, even for mouse and keyboard play.
        /// </summary>
        public static void ForceSelect(Selectable s)
        {
            DoSelect(s ? s.gameObject : null);
        }

        static void DoSelect(GameObject go)
        {
            // Any immediate selection replaces a pending deferred one.
            m_objectToDelayedSelect = null;

            if (EventSystem.current == null)
            {
                LOG.Error("NavigationBuilded.Select: current event system is null");
                return;
            }

            m_reselectFrame = Time.frameCount;
            // Clearing first means that selecting the object that is already selected still
            // deselects it and selects it again.
            EventSystem.current.SetSelectedGameObject(null);
            m_objectToSelect = go;
            if (go)
                EventSystem.current.SetSelectedGameObject(go);
        }

        public static void ClearSelection()
        {
            m_objectToSelect = null;
            m_objectToDelayedSelect = null;
            EventSystem.current.SetSelectedGameObject(null);
        }

        public static void Update()
        {
            if (m_objectToSelect)
            {
                // The selection is reapplied on the second frame after DoSelect or later, e.g.
                // DoSelect on frame 10 is reapplied on frame 12. While it waits, deferred
                // selection is not checked.
                if (m_reselectFrame + 1 < Time.frameCount)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(m_objectToSelect);
                    m_objectToSelect = null;
                }
                return;
            }

            if (m_objectToDelayedSelect && input != null)
            {
                // The deferred target is selected only once the navigation or submit input reports
                // up.
                if (input.uiNavigation.up
                    || input.submit.up
                    )
                {
                    DoSelect(m_objectToDelayedSelect);
                    m_objectToDelayedSelect = null;
                }
            }
        }

        public static void UpdateScroll_Vertical(ScrollRect rect, float dt)
        {
            if (!rect || input==null)
                return;

            // Scales movement by the fraction of the content that is visible. With a viewport of
            // 200 and content of 800 the ratio is 0.25, so longer content moves less in normalized
            // terms for the same input.
            float scrollRatio = rect.viewport.rect.height / rect.content.rect.height;
            var move = input.verticalScroll.value * rect.scrollSensitivity * dt * scrollRatio;

            // Keeps the normalized position within 0..1.
            rect.verticalNormalizedPosition = Mathf.Clamp01(rect.verticalNormalizedPosition + move);
        }
    }
}
