/*
 * Shows an item icon, plus an amount label for stacks over one, and fades both out along a cosine
 * curve over the given duration. SetItem sets that duration and hooks the label into the world UI;
 * Update then drives the fade and keeps the label on its anchor.
 */
using pellavel.unity;

using UnityEngine;
using UnityEngine.UI;
using GameItem = rpg.gameitem.GameItem;

namespace rpg.gameobject
{
	//--------------------------------------------------------------------------------
	public class LoosedItem : MonoBehaviour {
		[SerializeField] Renderer _IconRenderer;
		[SerializeField] Text _AmountText;
		[SerializeField] Transform _UIPoint;

		RectTransform m_ui;
		float m_fadeOutDuration;
		float m_time;

		//-------------------------------------------------------------
		public void SetItem(GameItem gi, int amount, float fadeOutDuration) {
			m_fadeOutDuration								= fadeOutDuration;
			if (!gi) {
				return;
			}
			// A null item leaves the icon untouched, but the fade still runs.
			_IconRenderer.material.mainTexture				= gi.LoadIconTexture();
			if (!_AmountText || !_UIPoint) {
				return;
			}

			_AmountText.gameObject.SetActive(amount > 1);
			_AmountText.text								= amount.ToString();
			if (amount <= 1) {
				return;
			}
			m_ui											= _AmountText.rectTransform;
			m_ui.position									= _UIPoint.position;
			m_ui.rotation									= _UIPoint.rotation;
			m_ui.localScale									= Vector3.one;
			m_ui.forward									= Vector3.forward;
			Gameplay.PerformGameAction(gameplay => gameplay.InitWorldUI(m_ui));
		}

		//-------------------------------------------------------------
		void Update() {
			m_time											+= pellavel.GameTime.gameDeltaTime;
			// Alpha equals cos(progress * pi/2), where progress is clamped to 0..1. It is 1 at the
			// start, about 0.71 halfway, and 0 at the end and afterwards.
			float alpha										= Mathf.Cos(Mathf.Clamp01(m_time / m_fadeOutDuration) * Mathf.PI*0.5f);
			_IconRenderer.material.SetFloat("_HeroTransparentAlpha", alpha);
			if (m_ui) {
				// The label follows _UIPoint every frame.
				m_ui.position								= _UIPoint.position;
				m_ui.localScale								= Vector3.one;
				_AmountText.color							= _AmountText.color.SetAlpha(alpha);
			}
		}

		//-------------------------------------------------------------
		void OnDestroy() {
			m_ui.Destroy();
		}
    }
}
