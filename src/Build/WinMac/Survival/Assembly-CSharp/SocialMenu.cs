/*
 * Shows social submenus for the hero named by heroID and sends social messages to it. At most one
 * submenu animator is open at a time: showing another triggers "off" on the old one and "on" on
 * the new one, and closing the window turns off the open one. Each action sends one A2A_Social
 * message and then closes the window.
 */
using UnityEngine;
using rpg.game;

namespace rpg.ui {
	public class SocialMenu : Window {
		public string			heroID					{ get; set; }

		Animator				m_currentSubmenu;

		protected override void OnCloseWindow () {
			if(m_currentSubmenu) {
				m_currentSubmenu.SetTrigger("off");
				m_currentSubmenu					= null;
			}
		}

		public void UI_ShowSubmenu(Animator animator) {
			// Picking the submenu that is already open does nothing, so its "on" trigger is not
			// fired again.
			if(m_currentSubmenu == animator)
				return;
			
			m_currentSubmenu?.SetTrigger("off");
			m_currentSubmenu						= animator;
			m_currentSubmenu?.SetTrigger("on");
		}

		public void UI_HideSubmenu() {
			m_currentSubmenu?.SetTrigger("off");
			m_currentSubmenu						= null;
		}

		public void UI_NeedItem(string itemID) {
			QHEvents.SendA2A_Social(heroID, new QHEvents.SocialParam() { itemID = itemID });
			CloseWindow();
		}

		public void UI_Gesture(string gesture) {
			QHEvents.SendA2A_Social(heroID, new QHEvents.SocialParam() { gesture = gesture });
			CloseWindow();
		}

		public void UI_Kick() {
			// Kick travels as the gesture "kick", not as a separate field.
			QHEvents.SendA2A_Social(heroID, new QHEvents.SocialParam() { gesture = "kick" });
			CloseWindow();
		}
	}
}
