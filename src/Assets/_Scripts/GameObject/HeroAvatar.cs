/*
 * Builds a hero look-alike under this object from a party slot, a Hero, item names or item
 * instances. Each Setup overload narrows down to the one taking Hat, Weapon and Shield. The hero
 * prefab is created once and reused. Equipment and customisation objects are collected in m_items,
 * so the next Setup can destroy them before rebuilding.
 */
using Hero = rpg.gameitem.Hero;
using rpg.gameitem;
using pellavel.unity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace rpg.gameobject
{
	//--------------------------------------------------------------------------------
	public class HeroAvatar : MonoBehaviour {
		[SerializeField] int _HeroIndex			= 0;
		[SerializeField] bool _SetupOnAwake;

		Hero m_hero;

		List<GameObject> m_items				= new List<GameObject>(8);

		//-------------------------------------------------------------
		void Awake() {
			if (_SetupOnAwake) {
				Setup();
			}
		}

		//-------------------------------------------------------------
		public void Setup() {
			rpg.game.Game game					= App.game;
			// An index outside the party hides the avatar instead of failing.
			if (_HeroIndex < 0 || _HeroIndex >= game.heroes.Count) {
				gameObject.SetActive(false);
				return;
			}
			Setup(game.heroes[_HeroIndex]);
		}

		//--------------------------------------------------------
		public void Setup(gameitem.Hero h) {
			if (!h) {
				gameObject.SetActive(false);
				return;
			}
			Setup(h.hat, h.weapon, h.shield, h.customisation, h.backpackGameItem.upgradeIndex);
		}

		//--------------------------------------------------------
		public void Setup(string hat, string weapon, string shield, gameitem.Hero.Customisation customisation, int backpackUpgradeIndex) {
			Setup(GameItemManager.CreateGameItem<Hat>(hat), GameItemManager.CreateGameItem<Weapon>(weapon),
					GameItemManager.CreateGameItem<Shield>(shield), customisation, backpackUpgradeIndex);
		}

		//--------------------------------------------------------
		public void Setup(Hat hat, Weapon weapon, Shield shield, gameitem.Hero.Customisation customisation, int backpackUpgradeIndex) {
			gameObject.SetActive(true);
			CreateHero();
			// Removes the objects made by the previous Setup, so repeated calls do not stack
			// equipment.
			m_items.ForEach(ObjectHelper.DestroyImmediate);
			m_items.Clear();
			Hero.SetupCustomisation(m_hero, customisation, backpackUpgradeIndex, m_items);
			GameHelpers.EquipHeroAvatar(hat, weapon, shield, m_hero.hatPoint, m_hero.weaponPoint, m_hero.shieldPoint, customisation, m_items);
			Hero.UpdateCustomisationItemVisibility(m_hero, GetComponentInChildren<HatObject>());
		}

		//-------------------------------------------------------------
		void CreateHero() {
			if (m_hero) {
				return;
			}
			// The prefab's children are moved directly under this object, and the Animator is
			// rebound so it drives the new hierarchy.
			m_hero				= ResourceHelper.Create<Hero>("heroes/hero_incognito");
			m_hero.transform.SetParent(transform, false);
			while (m_hero.transform.childCount > 0) {
				m_hero.transform.GetChild(0).SetParent(transform, false);
			}
			Animator animator	= GetComponent<Animator>();
			if (animator) {
				animator.Rebind();
			}
			// Strips every component except Hero, Transform and SceneUID.
			foreach (Component c in m_hero.GetComponents<Component>()) {
				if (!(c is Hero) && !(c is Transform) && !(c is SceneUID)) {
					DestroyImmediate(c);
				}
			}
		}
	}
}
