/*
 * A left/right value picker that holds an array of display strings and an index into it, and shows
 * the selected string in a label. Clicks, and horizontal navigation while its main button is
 * selected, move the index. These moves clamp or wrap depending on _Loop and then raise
 * onSelectedIndexChanged, whereas assigning selectedIndex only clamps and refreshes the text. A
 * static helper fills the picker with localized difficulty names.
 */
using System;
using rpg.game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace rpg.ui
{
    public class ListControl : MonoBehaviour
    {
        [SerializeField]
        Text _Text;
        [SerializeField]
        Button _Button;
        [SerializeField]
        Button _ButtonLeft;
        [SerializeField]
        Button _ButtonRight;
        [SerializeField]
        bool _Loop;
        [SerializeField]
        UnityEvent _InteractableOnActions;
        [SerializeField]
        UnityEvent _InteractableOffActions;
        int m_selectedIndex;

        public int selectedIndex
        {
            get
            {
                return m_selectedIndex;
            }
            set
            {
                // Example: with three values, assigning 5 stores 2. No change event is raised
                // here; only ChangeIndex raises one.
                m_selectedIndex = Mathf.Clamp(value, 0, m_values.Length - 1);
                UpdateText();
            }
        }

        /// <summary>
        /// Receives the new index after each click or navigation step, not after assignments to
        /// selectedIndex.
        /// </summary>
        public Action<int> onSelectedIndexChanged;

        public Selectable selectable { get { return _Button; } }

        /// <summary>
        /// Sets all three buttons together and runs the matching event list; the click handlers
        /// check only _Button's state.
        /// </summary>
        public bool interactable
        {
            get { return _Button.interactable; }
            set
            {
                _Button.interactable = value;
                _ButtonLeft.interactable = value;
                _ButtonRight.interactable = value;
                if (value)
                {
                    _InteractableOnActions.Invoke();
                }
                else
                {
                    _InteractableOffActions.Invoke();
                }
            }
        }
        
        /// <summary>
        /// Starts empty so Length can be read before SetValues runs.
        /// </summary>
        string[] m_values = new string[0];
        public void SetValues(string[] values)
        {
            // Null input leaves the previous values and index untouched.
            if(values == null)
            {
                return;
            }
            m_values = values;
            // Re-assigns the current index through the setter so it is clamped to the new length
            // and the label is refreshed.
            selectedIndex = m_selectedIndex;
        }

        /// <summary>
        /// Clicking the main button steps forward, the same as the right arrow.
        /// </summary>
        public void UI_OnClick()
        {
            if(!_Button.interactable)
            {
                return;
            }
            ChangeIndex(1);
        }

        public void UI_OnClickLeft()
        {
            if (!_Button.interactable)
            {
                return;
            }
            ChangeIndex(-1);
        }

        public void UI_OnClickRight()
        {
            if (!_Button.interactable)
            {
                return;
            }
            ChangeIndex(1);
        }

        void ChangeIndex(int change)
        {
            // Example over 3 values: index 2 plus 1 gives 3, which is clamped to 2 without _Loop
            // and wraps to 0 with it; -1 wraps to 2.
            m_selectedIndex += change;
            var maxIndex = (m_values.Length - 1);
            // An empty list gives -1, which is floored to 0 so the index settles at 0.
            if (maxIndex < 0)
            {
                maxIndex = 0;
            }

            if (!_Loop)
            {
                m_selectedIndex = Mathf.Clamp(m_selectedIndex, 0, maxIndex);
            }
            else
            {
                if (m_selectedIndex < 0)
                {
                    m_selectedIndex = maxIndex;
                }
                else if (m_selectedIndex > maxIndex)
                {
                    m_selectedIndex = 0;
                }
            }

            UpdateText();
            if (onSelectedIndexChanged != null)
            {
                onSelectedIndexChanged.Invoke(m_selectedIndex);
            }
        }

        void UpdateText()
        {
            if (_Text && m_values != null && selectedIndex >= 0 && selectedIndex < m_values.Length)
            {
                _Text.text = m_values[selectedIndex];
            }
        }

        void Update()
        {
            // Only the picker whose button is currently selected reacts, so several pickers on one
            // screen don't all move on one input.
            if (UI.selected != _Button || !_Button.interactable || UI.input == null)
            {
                return;
            }

            var navInput = UI.input.uiNavigation;
            // Requires a change in pressed state, so a held direction does not step every frame.
            if (navInput.changed && navInput.down)
            {
                // Only horizontally dominant input steps the index; vertically dominant input is
                // ignored here.
                if (Mathf.Abs(navInput.axes.x) > Mathf.Abs(navInput.axes.y))
                {
                    if (navInput.axes.x > 0)
                    {
                        UI_OnClickRight();
                    }
                    else if (navInput.axes.x < 0)
                    {
                        UI_OnClickLeft();
                    }
                }
            }
        }

        public static void InitAsDifficulty(ListControl lc, GameDifficulty currentDifficulty)
        {
            if (lc == null)
            {
                return;
            }

            // On Madness the three standard levels are listed without assigning an index, so the
            // previous index is kept, clamped to 0..2.
            if (currentDifficulty == GameDifficulty.Madness)
            {
                lc.SetValues(new string[] { GetDifficultyString(GameDifficulty.Easy), GetDifficultyString(GameDifficulty.Normal), GetDifficultyString(GameDifficulty.Hard) });
            }
            else
            {
                var gameParams = GlobalParams.game;
                // If the current difficulty can change, each standard level that can also be
                // changed is listed in Easy, Normal, Hard order.
                if (gameParams.GetDifficulty(currentDifficulty).canBeChanged)
                {
                    var values = new System.Collections.Generic.List<string>();
                    if (gameParams.GetDifficulty(GameDifficulty.Easy).canBeChanged)
                    {
                        values.Add(GetDifficultyString(GameDifficulty.Easy));
                    }
                    if (gameParams.GetDifficulty(GameDifficulty.Normal).canBeChanged)
                    {
                        values.Add(GetDifficultyString(GameDifficulty.Normal));
                    }
                    if (gameParams.GetDifficulty(GameDifficulty.Hard).canBeChanged)
                    {
                        values.Add(GetDifficultyString(GameDifficulty.Hard));
                    }
                    lc.SetValues(values.ToArray());
                    // If the current name is not in the list, IndexOf gives -1 and the setter
                    // clamps it to 0.
                    lc.selectedIndex = values.IndexOf(GetDifficultyString(currentDifficulty));
                }
                else
                {
                    // A difficulty that cannot be changed shows just its own name as the only
                    // choice.
                    lc.SetValues(new string[] { GetDifficultyString(currentDifficulty) });
                    lc.selectedIndex = 0;
                }
            }
        }

        static string GetDifficultyString(GameDifficulty difficulty)
        {
            // The key is built from the lower-cased enum name, so Hard gives difficulty_hard.
            return Localization.GetUIText("difficulty_" + difficulty.ToString().ToLower());
        }
    }
}
