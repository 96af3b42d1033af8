/*
 * Sign above an interactive object; SetHIO must be called before it updates. While that object's
 * interaction runs, Update shows the action marker and the needed-item icon, and fills the timer
 * from the interaction's progress. DoAction sends the object through the "doAction" client event,
 * and OnEnable hides everything and clears the timer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	/// <summary>
	/// UI вывески действия над интерактивным объектом.
	/// </summary>
	public class ActionSign : MonoBehaviour
	{
		[SerializeField]
		private GameObject _OnActionObject;

		[SerializeField]
		private Image _ActionTimer;

		[SerializeField]
		private GameObject _ItemObject;

		[SerializeField]
		private Image _ItemIcon;

		private rpg.gameobject.HeroInteractionObject m_hio;

		/// <summary>
		/// Выполнить действие.
		/// </summary>
		public void DoAction()
		{
			ClientEvents.SendEvent("doAction", m_hio);
		}

		/// <summary>
		/// Установить интерактивный объект.
		/// </summary>
		public void SetHIO(rpg.gameobject.HeroInteractionObject hio)
		{
			m_hio = hio;
		}

		/// <summary>
		/// Вызывается по завершении взаимодействия.
		/// </summary>
		public void OnFinishInteraction()
		{
			if (_OnActionObject) _OnActionObject.SetActive(false);
			if (_ItemObject) _ItemObject.SetActive(false);
			if (_ItemIcon) _ItemIcon.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			if (_OnActionObject) _OnActionObject.SetActive(false);
			if (_ItemObject) _ItemObject.SetActive(false);
			if (_ItemIcon) _ItemIcon.gameObject.SetActive(false);
			if (_ActionTimer) _ActionTimer.fillAmount = 0;
		}

		private void Update()
		{
			// Nothing is shown until the object is initialized and an interaction is running.
			if (!m_hio.initialized || !m_hio.onInteraction) return;

			if (_OnActionObject && !_OnActionObject.activeSelf) _OnActionObject.SetActive(true);
			// The item icon is shown only when the interactable requires an item.
			if (_ItemIcon && !_ItemIcon.gameObject.activeSelf && !string.IsNullOrEmpty(m_hio.gameItem.asInteractable.neededItem))
			{
				if (_ItemObject) _ItemObject.SetActive(true);
				_ItemIcon.gameObject.SetActive(true);
				// The sprite is created once and kept when the sign is re-enabled.
				if (!_ItemIcon.sprite)
				{
					var item = rpg.gameitem.GameItemManager.CreateGameItem(m_hio.gameItem.asInteractable.neededItem);
					if (item) _ItemIcon.sprite = item.LoadIcon();
				}
			}
			// The timer's fill follows the interaction's progress.
			if (_ActionTimer) _ActionTimer.fillAmount = m_hio.interactionProgress;
		}
	}
}
