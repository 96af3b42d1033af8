/*
 * Shows a world-space UI panel while at least one hero is inside this object's trigger, and hides
 * it when the last hero leaves. Start localizes the panel, moves it to the anchor point and passes
 * it to a callback given to Gameplay.PerformGameAction, which sets it up and hides it.
 */
using UnityEngine;
using System.Collections.Generic;
using rpg.gameobject;

namespace rpg
{
	public class AutoBanner : MonoBehaviour
	{
		[SerializeField] private RectTransform _UI;
		[SerializeField] private Transform _UIPoint;
		/// <summary>
		/// Heroes now inside the trigger. Each hero is listed once, so the panel hides only when
		/// every hero that entered has left.
		/// </summary>
		private List<Hero> m_heroes = new List<Hero>(4);
		private bool m_uiShown;

		public void ShowUI(bool show)
		{
			m_uiShown = show;
			if(_UI)
				_UI.gameObject.SetActive(show);
		}

		void Start()
		{
			if (!_UIPoint || !_UI) return;
			Localization.LocalizeUI(_UI.gameObject);
			_UI.position = _UIPoint.position;
			InitWorldUI(_UI);
		}
		void OnEnable()
		{
			// OnDisable hides the panel but keeps m_uiShown, so re-enabling brings the panel back
			// only if it was showing.
			if (m_uiShown) ShowUI(m_uiShown);
		}
		void OnDisable()
		{
			if(_UI)
				_UI.gameObject.SetActive(false);
		}

		void OnTriggerEnter(Collider c)
		{
			var h = c.gameObject.GetComponentInParent<Hero>();
			if (!h) return;
			ShowUI(true);
			if (!m_heroes.Contains(h)) m_heroes.Add(h);
		}

		void OnTriggerExit(Collider c)
		{
			var h = c.gameObject.GetComponentInParent<Hero>();
			if (!h) return;
			if (m_heroes.Contains(h)) m_heroes.Remove(h);
			if (m_heroes.Count == 0) ShowUI(false);
		}

		private void InitWorldUI(RectTransform ui)
		{
			if (!ui) return;
			ui.forward = Vector3.forward;
			Gameplay.PerformGameAction(gameplay => {
				if (!ui) return;
				gameplay.InitWorldUI(ui);
				var c = ui.GetComponentInChildren<Canvas>();
				if (c)
				{
					// With overrideSorting on, the canvas draws one step above its previous
					// sorting order.
					c.sortingOrder++;
					c.overrideSorting = true;
				}
				ui.gameObject.SetActive(false);
			});
		}
	}
}
