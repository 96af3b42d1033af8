/*
 * Radial social menu. A stick direction picks one of the child items, a submit calls Invoke to
 * fire it, and each fired item sends one A2A_Social message (item, gesture, emoji or "kick") to
 * heroID and closes the window. m_items is fixed in Awake, and m_current is cleared on close, so
 * Invoke does nothing after reopening until the stick moves again.
 */
using UnityEngine;
using UnityEngine.UI;
using rpg.game;

namespace rpg.ui {
	public class SocialMenuSimple : Window {
		public string				heroID { get; set; }
		[SerializeField] Transform	_Items;
		[SerializeField] bool		_UseScrollForNavigation;
		[SerializeField] Image		_HeroIcon;

		SocialMenuSimple_Item[]		m_items;
		SocialMenuSimple_Item		m_current;

		protected override void Awake () {
			base.Awake();

			// The child order of the items sets their order clockwise around the circle, starting
			// at the top.
			m_items = _Items.GetComponentsInChildren<SocialMenuSimple_Item>();
		}

		protected override void OnOpenWindow () {
			_HeroIcon.sprite = HeroCustomisationTextures.GetFullSprite(heroID);
		}

		protected override void OnCloseWindow () {
			m_current						= null;
		}

		public void Invoke() {
			m_current?.Invoke();
		}

		public void UI_NeedItem(string itemID) {
			QHEvents.SendA2A_Social(heroID, new QHEvents.SocialParam() { itemID = itemID });
			CloseWindow();
		}

		public void UI_Gesture(string gesture) {
			QHEvents.SendA2A_Social(heroID, new QHEvents.SocialParam() { gesture = gesture });
			CloseWindow();
		}

		public void UI_Emoji(string emoji) {
			QHEvents.SendA2A_Social(heroID, new QHEvents.SocialParam() { emoji = emoji });
			CloseWindow();
		}

		public void UI_Kick() {
			QHEvents.SendA2A_Social(heroID, new QHEvents.SocialParam() { gesture = "kick" });
			CloseWindow();
		}

		/// <summary>
		/// Converts the stick direction into an item index on each manual update and selects that
		/// item.
		/// </summary>
		public override void ManualUpdate (float dt) {
			base.ManualUpdate (dt);
			if(UI.input == null)
				return;
			var axes = !_UseScrollForNavigation ?
				UI.input.uiNavigation.axes :
				new Vector2(UI.input.horizontalScroll.rawValue, UI.input.verticalScroll.rawValue);
			// Inputs shorter than 0.3 are treated as centred and keep the current item.
			if(axes.magnitude < 0.3f)
				return;
			// Vector2.Angle is unsigned (0 to 180), so a left-pointing input is mirrored to make
			// the angle run clockwise from up through 360.
			var angle = Vector2.Angle(Vector2.up, axes);
			if(axes.x < 0)
				angle = 360 - angle;
			var portion = 360.0f / m_items.Length;
			// With four items each sector is 90 degrees: right (90) gives index 1 and left (270)
			// gives index 3. The clamp keeps the result inside the array.
			var index = Mathf.FloorToInt(angle / portion);
			index = Mathf.Clamp(index, 0, m_items.Length-1);
			m_current = m_items[index];
			if(UI.selected != m_current.selectable) {
				UI.Select(m_current.selectable);
			}
		}
	}
}
