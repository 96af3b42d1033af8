using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    /// <summary>
    /// Информация о персонаже в списке персонажей.
    /// </summary>
    public class CharactersChar : MonoBehaviour
    {
        [SerializeField]
        private Text _Name;

        [SerializeField]
        private Button _Button;

        /// <summary>
        /// Вызывается при выборе персонажа.
        /// </summary>
        public event System.Action onSelect;

        /// <summary>
        /// Элемент выбора.
        /// </summary>
        public Selectable selectable { get { return _Button; } }

        /// <summary>
        /// Установить имя.
        /// </summary>
        public void SetName(string text)
        {
            _Name.text = text;
        }

        public void UI_OnSelect()
        {
            // With no subscribers, nothing happens.
            onSelect?.Invoke();
        }
    }
}
