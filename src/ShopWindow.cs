/*
 * Runs a shop window with buy, sell and upgrade tabs, each a Tab holding ShopSlot objects taken
 * from one shared pool. Init must run first, because it creates that pool and the two
 * amount-picker windows that CreateShopSlot, BuyItem and SellItem rely on. Reset fills the tabs
 * from the shop's item IDs and the hero's equipment and backpack. Clicking a slot sends a buy,
 * sell or upgrade request through QHEvents, and the events subscribed in Awake then update the
 * slots and start flying resource-icon tokens. ManualUpdate moves those tokens, handles tab
 * switching and keeps the selection inside the visible tab.
 */
using System;
using System.Collections.Generic;
using pellavel;
using pellavel.math;
using pellavel.store;
using pellavel.unity;
using rpg.game;
using rpg.gameitem;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace rpg.ui {

public class ShopWindow : Window {

	/// <summary>
	/// Each tab has a scroll rect, a container that its pooled slots are parented to, and a toggle.
	/// The listeners that Reset adds to the toggles switch the scroll rects on and off.
	/// </summary>
	[SerializeField] ScrollRect _BuyScrollRect;
	[SerializeField] RectTransform _BuySlots;
	[SerializeField] Toggle _BuyToggle;

	[SerializeField] ScrollRect _SellScrollRect;
	[SerializeField] RectTransform _SellSlots;
	[SerializeField] Toggle _SellToggle;

	[SerializeField] ScrollRect _UpgradeScrollRect;
	[SerializeField] RectTransform _UpgradeSlots;
	[SerializeField] Toggle _UpgradeToggle;

	[SerializeField] RectTransform _NPCIcon;
	[SerializeField] Text _NPCName;

	/// <summary>
	/// Template that Init clones twice: one copy for picking a buy amount and one for a sell
	/// amount.
	/// </summary>
	[SerializeField] ShopSelectAmountWindow _SelectAmountWindow;

	[SerializeField] CurrencyPanel _CurrencyPanel;

	/// <summary>
	/// Tuning values for the flying resource tokens that AddResourceAnim creates and ManualUpdate
	/// moves.
	/// </summary>
	[Serializable]
	public class ResourceAnimParams {
		/// <summary>
		/// Each token gets a random sideways wobble amplitude between zero and this value.
		/// </summary>
		public float _Amp = 100;
		/// <summary>
		/// Multiplies the wobble phase, so larger values make the token swing from side to side
		/// faster.
		/// </summary>
		public float _TimeScale = 3;
		public float _Time = 1;												// время анима для героя
		public float _Delay = 0.02f;											// задержка между показом ресурсов
		/// <summary>
		/// Lowest speed factor. A token's speed varies between this fraction and full speed as the
		/// sine of its timePhase changes.
		/// </summary>
		public float _TimePhase = 0.2f;
		/// <summary>
		/// Rate at which a token's timePhase advances, which sets how quickly its speed rises and
		/// falls.
		/// </summary>
		public float _TimePhaseScale = 1.5f;
		/// <summary>
		/// Passed to the currency panel as the spin time when a token arrives.
		/// </summary>
		public float _ResourceSpinTime = 0.5f;
		public AudioSource _Sound;
	}
	[SerializeField] ResourceAnimParams _ResourceAnimParams;

	[SerializeField] RectTransform _FlyEffectParent;
	[SerializeField] RectTransform _BackpackFlyPoint;

	/// <summary>
	/// Backdrop that is shown only while an amount window is open.
	/// </summary>
	[SerializeField] GameObject _WindowsBack;

	HUD.ShopParams m_params;
	string[] m_items;
	Hero m_hero;

	Camera m_camera;

	ObjectsPool<ShopSlot> m_slotsPool;

	/// <summary>
	/// Holds the loaded NPC icon and every token object. Clear destroys all of them.
	/// </summary>
	List<Component> m_toDestroy = new List<Component>();

	/// <summary>
	/// One flying token. t is its elapsed time and stays negative while it waits out its start
	/// delay. fromPos and to are local points in _FlyEffectParent, and ampDir is perpendicular to
	/// the path. resourceAmount is added to the currency panel when the token arrives.
	/// </summary>
	class ResourceAnim {
		public Transform obj;
		public Vector3 fromPos;
		public Vector3 to;
		public Vector3 ampDir;
		public float t;
		public float phase;
		public float timePhase;
		public float amp;
		public string resourceID;
		public int resourceAmount;
	}
	List<ResourceAnim> m_anims = new List<ResourceAnim>();

	/// <summary>
	/// Last selected element. UpdateScroll selects it again when focus leaves the visible tab.
	/// </summary>
	Selectable m_lastSelected = null;

	/// <summary>
	/// Slots are kept in display order. activeSlot is the slot whose request is waiting for its
	/// result event.
	/// </summary>
	class Tab {
		public bool enabled;
		public AutoScroll autoScroll = new AutoScroll();
		public List<ShopSlot> slots = new List<ShopSlot>(32);
		public ShopSlot activeSlot;
		/// <summary>
		/// Chains each slot to the one before it. This must run again after any slot is added or
		/// removed, or navigation will point at stale slots.
		/// </summary>
		public void BuildNavigation() {
			ShopSlot prev = null;
			foreach (var slot in slots) {
				slot.SetupNavigation(prev);
				prev = slot;
			}
		}
		public void SelectFirst() {
			if (slots.Count > 0) {
				UI.Select(slots[0].selectable);
			}
		}
		public void UpdateSlots() {
			foreach (var slot in slots) {
				slot.UpdateSlot();
			}
		}
		public void AddSlot(ShopSlot slot) {
			if (slot) {
				slots.Add(slot);
			}
		}
		/// <summary>
		/// Compares items by reference, not by item ID.
		/// </summary>
		public bool HasSlot(GameItem gi) {
			return slots.Any(s => s.gameItem == gi);
		}
	}
	Tab m_buy = new Tab();
	Tab m_sell = new Tab();
	Tab m_upgrade = new Tab();

	/// <summary>
	/// Holds only the toggles of enabled tabs, in buy, sell, upgrade order. Tab cycling and the
	/// ChangeTab hint use it.
	/// </summary>
	List<Toggle> m_toggles = new List<Toggle>(4);
	ShopSelectAmountWindow m_buyWindow;
	ShopSelectAmountWindow m_sellWindow;

	List<ControlInfo.ControlType> m_infoTypes = new List<ControlInfo.ControlType>(4);

	protected override void Awake() {
		base.Awake();
		// The handlers ignore events while the window is closed or when the event is meant for
		// another hero.
		GameEvents.SubscribeForEvent(QHEventType.S2S_ItemBought, this, (me, e) => me.OnItemBought(e));
		GameEvents.SubscribeForEvent(QHEventType.S2S_ItemSold, this, (me, e) => me.OnItemSold(e));
		GameEvents.SubscribeForEvent(QHEventType.A2A_ItemUpgraded, this, (me, e) => me.OnItemUpgraded(e));
	}
	
	public void Init() {
		if (m_slotsPool == null) {
			// The pool is created only on the first call to Init, but the amount windows are
			// cloned again on every call.
			m_slotsPool = new ObjectsPool<ShopSlot>("ShopSlots", 36 * 4, ObjectCreator.CreateShopSlot);
		}

		m_buyWindow = Instantiate(_SelectAmountWindow, transform);
		m_buyWindow.transform.localPosition = Vector3.zero;
		m_buyWindow.onAmountSelected = BuyAmount;
		m_buyWindow.SetControlInfoPanel(controlInfoPanel);

		m_sellWindow = Instantiate(_SelectAmountWindow, transform);
		m_sellWindow.transform.localPosition = Vector3.zero;
		m_sellWindow.onAmountSelected = SellAmount;
		m_sellWindow.SetControlInfoPanel(controlInfoPanel);
	}

	public void Reset(Hero hero, string[] items, HUD.ShopParams param, Camera camera) {
		m_hero = hero;
		m_items = items;
		m_params = param;
		m_camera = camera;

		// Clear runs first so that slots from the previous shop go back to the pool and the toggle
		// list is rebuilt from scratch.
		Clear();
		m_toggles.Add(_BuyToggle);
		if (param.allowSell) {
			m_toggles.Add(_SellToggle);
		}
		if (param.allowUpgrade) {
			m_toggles.Add(_UpgradeToggle);
		}
		// Each listener shows only its own tab's scroll rect and refreshes the control hints when
		// its toggle turns on.
		m_toggles.ForEach(t => {
			t.onValueChanged.AddListener(on => {
				if (on) {
					UpdateInfoPanel();
				}
				if (t == _BuyToggle) {
					_BuyScrollRect.gameObject.SetActive(on);
				} else
				if (t == _SellToggle) {
					_SellScrollRect.gameObject.SetActive(on);
				} else
				if (t == _UpgradeToggle) {
					_UpgradeScrollRect.gameObject.SetActive(on);
				}
			});
		});

		var iconRect = GameHelpers.LoadUIIcon("UI/Icons/" + param.npcIcon + "_full", _NPCIcon);
		m_toDestroy.Add(iconRect);
		_NPCName.text = Localization.GetSubstitution(App.aliases.GetID(param.npcID));

		// If the active tab is about to be hidden, the buy tab is switched on before its toggle
		// disappears.
		if (!param.allowUpgrade && _UpgradeToggle.isOn) {
			_BuyToggle.isOn = true;
		}
		_UpgradeToggle.gameObject.SetActive(param.allowUpgrade);

		if (!param.allowSell && _SellToggle.isOn) {
			_BuyToggle.isOn = true;
		}
		_SellToggle.gameObject.SetActive(param.allowSell);

		// Items that are not upgradable are always listed for sale. An upgradable item is listed
		// only if its minHeroLevel is below the hero's level: at hero level 5, an item with
		// minHeroLevel 4 is shown and one with 5 is not.
		var heroLevel = m_hero.level;
		foreach (var itemID in items) {
			var gi = Shop.GetStoreGameItem(itemID) as UpgradableGameItem;
			// если gi == null, это может быть предмет, а не апгрейдабл (заточка)
			// если gi != null, это может быть предмет прошлого левела (за дохуя коинов купят)
			if (!gi || gi.minHeroLevel < heroLevel) {
				// CreateShopSlot returns null for items without a price or with an invalid one,
				// and AddSlot ignores null.
				var slot = CreateShopSlot(itemID, ShopSlot.Mode.Buy, BuyItem, _BuySlots);
				
				m_buy.AddSlot(slot);
			}
		}
		_BuyScrollRect.verticalNormalizedPosition = 1;
		m_buy.enabled = true;
		m_buy.BuildNavigation();
		// Turning the toggle off and on again fires onValueChanged, so the scroll rect and hints
		// match even when the toggle was already on.
		if (_BuyToggle.isOn) {
			_BuyToggle.isOn = false;
			_BuyToggle.isOn = true;
			m_buy.SelectFirst();
		}
		m_buy.autoScroll.Init(_BuyScrollRect, 0.2f, 0.8f, true);

		if (param.allowSell) {
			m_sell.enabled = true;
			// Adds one sell slot for each non-empty backpack slot that does not hold a quest item.
			foreach (var slot in m_hero.backpack.slots) {
				if (!slot.empty && !Game.IsQuestItem(slot.item)) {
					var sslot = CreateShopSlot(slot.item, ShopSlot.Mode.Sell, SellItem, SellAllItems, _SellSlots);
					m_sell.AddSlot(sslot);
				}
			}
			_SellScrollRect.verticalNormalizedPosition = 1;
			m_sell.BuildNavigation();
			if (_SellToggle.isOn) {
				_SellToggle.isOn = false;
				_SellToggle.isOn = true;
				m_sell.SelectFirst();
			}
			m_sell.autoScroll.Init(_SellScrollRect, 0.2f, 0.8f, true);
		}

		if (param.allowUpgrade) {
			m_upgrade.enabled = true;

			// Equipped weapon, hat and shield come first, then the backpack items.
			// CreateUpgradeSlot filters out empty or ineligible items.
			m_upgrade.AddSlot(CreateUpgradeSlot(m_hero.weapon));
			m_upgrade.AddSlot(CreateUpgradeSlot(m_hero.hat));
			m_upgrade.AddSlot(CreateUpgradeSlot(m_hero.shield));

			m_hero.backpack.slots.ForEach(s => m_upgrade.AddSlot(CreateUpgradeSlot(s.item)));
			_UpgradeScrollRect.verticalNormalizedPosition = 1;
			m_upgrade.BuildNavigation();
			if (_UpgradeToggle.isOn) {
				_UpgradeToggle.isOn = false;
				_UpgradeToggle.isOn = true;
				m_upgrade.SelectFirst();
			}
			m_upgrade.autoScroll.Init(_UpgradeScrollRect, 0.2f, 0.8f, true);
		}

		lastSelected = UI.selectedGameObject;
		_CurrencyPanel.ForceUpdatePanel_Backpack(m_hero);
		UpdateInfoPanel();
	}

	/// <summary>
	/// Adds upgrade slots for the camp chest and the backpack. CheckDeleteSlots exempts these two
	/// items, because the hero never holds them as item instances.
	/// </summary>
	public void AddHeroBackpackUpgrade() {
		m_upgrade.AddSlot(CreateShopSlot(m_hero.campChestGameItem, ShopSlot.Mode.Upgrade, UpgradeItem, null, _UpgradeSlots));
		m_upgrade.AddSlot(CreateShopSlot(m_hero.backpackGameItem, ShopSlot.Mode.Upgrade, UpgradeItem, null, _UpgradeSlots));
		m_upgrade.BuildNavigation();
		_UpgradeScrollRect.verticalNormalizedPosition = 1;
	}

	public void UI_HideWindows()
	{
		HideBuyWindow();
		HideSellWindow();
	}

	protected override void OnCloseWindow() {
		UI_HideWindows();
		Clear();
	}

	/// <summary>
	/// An open amount window is closed first. Cancel reaches the base window only when neither
	/// amount window is open.
	/// </summary>
	public override bool OnCancel() {
		if (m_buyWindow.open) {
			HideBuyWindow();
			return true;
		}
		if (m_sellWindow.open) {
			HideSellWindow();
			return true;
		}
		return base.OnCancel();
	}

	/// <summary>
	/// The item must be upgradable, and either listed in the shop's items or covered by a
	/// canUpgradeAll flag for its type. For example, an unlisted weapon gets a slot when
	/// canUpgradeAllWeapons is set, while an unlisted hat with canUpgradeAllHats unset gets none.
	/// </summary>
	ShopSlot CreateUpgradeSlot(GameItem item) {
		if (!item || !(item.asUpgradable)) {		// weapon, hat & ect
			return null;
		}

		if (Array.IndexOf(m_items, item.itemID) == -1) {
			if ((!m_params.canUpgradeAllWeapons || item.type != GameItem.Type.Weapon) &&
				(!m_params.canUpgradeAllHats || item.type != GameItem.Type.Hat) &&
				(!m_params.canUpgradeAllShields || item.type != GameItem.Type.Shield)) {
				return null;
			}
		}

		return CreateShopSlot(item, ShopSlot.Mode.Upgrade, UpgradeItem, null, _UpgradeSlots);
	}

	ShopSlot CreateShopSlot(string itemID, ShopSlot.Mode mode, Action<ShopSlot> action, RectTransform parent) {
		var gi = Shop.GetStoreGameItem(itemID);
		return CreateShopSlot(gi, mode, action, null, parent);
	}

	ShopSlot CreateShopSlot(GameItem gi, ShopSlot.Mode mode, Action<ShopSlot> action, Action<ShopSlot> alternativeAction, RectTransform parent) {
		// In upgrade mode a null price means there is no next upgrade. Such a slot is shown only
		// when the item is at its final level of a multi-level chain. With upgradeCount 3 the slot
		// is shown at upgradeIndex 2 and hidden at index 1. With upgradeCount 1 it is always
		// hidden.
		var price = GetPrice(gi, mode);		// no sell price = cant sell
		if (price == null) {
			if (mode != ShopSlot.Mode.Upgrade) {
				return null;
			}
			var upgradableItem = gi.asUpgradable;
			if (!upgradableItem || (upgradableItem.upgradeIndex + 1) != upgradableItem.upgradeCount || upgradableItem.upgradeCount == 1) {			// invisible item if repair / upgradeCount 1
				return null;
			}
		} else if (!IsPriceValid(price)) {
			return null;
		}

		var slot = m_slotsPool.GetObject();
		slot.Init(m_hero, gi, action, alternativeAction, price, mode);
		// worldPositionStays is false, so the slot takes its layout from the container and keeps
		// no position from its time in the pool.
		slot.transform.SetParent(parent, false);
		slot.gameObject.SetActive(true);
		return slot;
	}

	void BuyItem(ShopSlot slot) {
		// activeSlot is set before the request goes out, so that OnItemBought and BuyAmount know
		// which slot it came from. Instance items, and items whose price has more than one
		// component, are bought one at a time without the amount window.
		m_buy.activeSlot = slot;
		if (slot.gameItem.instance || ((IStorePrice)slot.gameItem.price).prices.Length > 1) {
			var data = new QHEvents.SendBuyItemParams {
				entityID = slot.gameItem.itemID,
				amount = 1
			};
			QHEvents.SendS2S_BuyItem(m_hero.instanceID, data);
			return;
		}

		ShowBuyWindow(slot);
	}

	void SellItem(ShopSlot slot) {
		if (!m_sell.enabled) {
			return;
		}

		m_sell.activeSlot = slot;
		// Instance items are sold one at a time by their instance ID. Stackable items open the
		// amount window instead.
		if (slot.gameItem.instance) {
			var data = new QHEvents.SendSellItemParams {
				entityID = slot.gameItem.instanceID,
				shopName = m_params.shopName,
				amount = 1
			};
			QHEvents.SendS2S_SellItem(m_hero.instanceID, data);
			return;
		}

		ShowSellWindow(slot);
	}

	void SellAllItems(ShopSlot slot) {
		if (!m_sell.enabled) {
			return;
		}

		m_sell.activeSlot = slot;

		// Sells the slot's whole amount in a single request.
		var data = new QHEvents.SendSellItemParams {
			entityID = slot.gameItem.instanceID,
			shopName = m_params.shopName,
			amount = slot.amount
		};
		QHEvents.SendS2S_SellItem(m_hero.instanceID, data);
	}

	void UpgradeItem(ShopSlot slot) {
		if (!m_upgrade.enabled) {
			return;
		}

		m_upgrade.activeSlot = slot;
		var uitem = slot.gameItem as UpgradableGameItem;
		// Asks to upgrade the item's current upgrade parameter. OnItemUpgraded handles the result.
		var data = new QHEvents.SendUpgradeItemParams {
			entityID = slot.gameItem.instanceID,
			parameterID = uitem.upgradeParameterName
		};
		QHEvents.SendS2S_UpgradeItem(m_hero.instanceID, data);
	}

	void CheckCreateSellSlots(GameItem gi) {

		if (!m_sell.enabled) {
			return;
		}

		if (m_sell.HasSlot(gi)) {
			return;
		}

		// The new slot goes at the end of the tab, so navigation is rebuilt and the list scrolls
		// back to the top.
		m_sell.AddSlot(CreateShopSlot(gi, ShopSlot.Mode.Sell, SellItem, SellAllItems, _SellSlots));
		m_sell.BuildNavigation();
		_SellScrollRect.verticalNormalizedPosition = 1;
	}

	void CheckCreateUpgradeSlots(GameItem gi) {
		if (!m_upgrade.enabled) {
			return;
		}

		var uitem = gi.asUpgradable;
		if (!uitem) {
			return;
		}

		if (m_upgrade.HasSlot(gi)) {
			return;
		}

		var slot = CreateUpgradeSlot(gi);
		if (!slot) {
			return;
		}

		m_upgrade.AddSlot(slot);
		m_upgrade.BuildNavigation();
		_UpgradeScrollRect.verticalNormalizedPosition = 1;
	}

	void CheckDeleteSlots(Tab tab) {
		if (!m_hero || !tab.enabled) {
			return;
		}

		var changed = false;
		// Walks the list backwards so that RemoveAt does not shift the slots not yet visited. A
		// slot is removed once the hero no longer has its item instance.
		for (var i = tab.slots.Count - 1; i >= 0; --i) {
			var slot = tab.slots[i];
			if (!m_hero.HasItem(slot.gameItem.instanceID) && slot.gameItem != m_hero.campChestGameItem && slot.gameItem != m_hero.backpackGameItem) {
				tab.slots.RemoveAt(i);
				m_slotsPool.RecycleObject(slot);
				changed = true;
			}
		}

		if (changed) {
			tab.BuildNavigation();
		}
	}

	/// <summary>
	/// Rebuilds the hint list from the active tab. With all three tabs enabled and upgrade active
	/// it holds ChangeTab, Upgrade, Close. With only the buy tab it holds Buy, Close.
	/// </summary>
	void UpdateInfoPanel() {
		m_infoTypes.Clear();

		if (m_toggles.Count > 1) {
			m_infoTypes.Add(ControlInfo.ControlType.ChangeTab);
		}

		if (_SellToggle.isOn) {
			m_infoTypes.Add(ControlInfo.ControlType.Sell);
			m_infoTypes.Add(ControlInfo.ControlType.SellAll);
		} else if (_BuyToggle.isOn) {
			m_infoTypes.Add(ControlInfo.ControlType.Buy);
		} else {
			m_infoTypes.Add(ControlInfo.ControlType.Upgrade);
		}

		m_infoTypes.Add(ControlInfo.ControlType.Close);

		SetControlInfos(m_infoTypes.ToArray());
		UpdateControlInfoPanel();
	}

	public override void ManualUpdate(float gdt) {
		base.ManualUpdate(gdt);
		if (!open) {
			return;
		}

		// Tokens and scrolling are driven by real delta time, not by the gdt argument.
		var dt = GameTime.realDeltaTime;

		var playSound = false;
		for (var i = m_anims.Count - 1; i >= 0; --i) {
			var anim = m_anims[i];
			
			// This is read before t advances, so a token is activated on the first frame its t
			// becomes non-negative.
			var firstFrame = anim.t <= 0;
			anim.timePhase += dt * _ResourceAnimParams._TimePhaseScale;
			// The speed factor moves between _TimePhase and 1. A flight therefore lasts at least
			// _Time and at most _Time / _TimePhase seconds: 1 to 5 seconds with the defaults.
			anim.t += dt * (_ResourceAnimParams._TimePhase + Mathf.Abs(Mathf.Sin(anim.timePhase)) * (1 - _ResourceAnimParams._TimePhase));

			if (anim.t < 0) {
				continue;
			}

			// When a token arrives it is destroyed and its amount is credited to the currency
			// panel. The sound plays once per frame, however many tokens land in that frame.
			if (anim.t >= _ResourceAnimParams._Time) {
				anim.obj.Destroy();
				m_anims.RemoveAt(i);
				_CurrencyPanel.UpdateCurrency(anim.resourceID, anim.resourceAmount, _ResourceAnimParams._ResourceSpinTime);
				playSound = true;
				continue;
			}

			if (firstFrame) {
				anim.obj.gameObject.SetActive(true);
			}
			
			var t = anim.t / _ResourceAnimParams._Time;
			
			var p = Vector3.Lerp(anim.fromPos, anim.to, t);
			// The wobble is scaled by sin(t·π), which is zero at both ends of the flight, so a
			// token starts and lands exactly on its endpoints.
			var amp = anim.amp * Mathf.Sin(t * Mathf.PI);
			var phase = (anim.t + anim.phase) * _ResourceAnimParams._TimeScale; 
			p += anim.ampDir * Mathf.Sin(phase) * amp;
			anim.obj.localPosition = p;
		}
		if (playSound) {
			_ResourceAnimParams._Sound.Play();
		}
		// Whenever no tokens are flying, the panel is reset to the backpack's real values on every
		// frame.
		if (m_anims.Count == 0) {
			_CurrencyPanel.ForceUpdatePanel_Backpack(m_hero);
		}

		if (!m_buyWindow.open && !m_sellWindow.open) {
			if (_BuyToggle.isOn) {
				UpdateScroll(m_buy, _BuyScrollRect, dt);
			} else if (_SellToggle.isOn) {
				UpdateScroll(m_sell, _SellScrollRect, dt);
			} else {
				UpdateScroll(m_upgrade, _UpgradeScrollRect, dt);
			}

			// Moving the selection onto a tab toggle turns that toggle on, so navigating to a tab
			// header switches tabs.
			if (UI.selected) {
				m_lastSelected = UI.selected;
				var toggle = UI.selected.GetComponent<Toggle>();
				if (toggle && !toggle.isOn) {
					toggle.isOn = true;
				}
			}

			if (UI.input != null) {
				var tab = 0;
				if (UI.input.tabLeft.down) {
					tab = -1;
				}
				if (UI.input.tabRight.down) {
					tab = 1;
				}
				if (tab != 0) {
					// Starts from the toggle that is on and steps in the pressed direction,
					// skipping toggles whose objects are inactive.
					var index = m_toggles.IndexOf(m_toggles.First(t => t.isOn));
					for (var i = 0; i < m_toggles.Count; ++i) {
						index = (index + tab).Repeat(m_toggles.Count);
						var toggle = m_toggles[index];
						if (toggle.gameObject.activeSelf) {
							toggle.isOn = true;
							break;
						}
					}
				}

				// Sell-all acts only when the selected element belongs to a slot in the sell tab.
				if (UI.input.sellAll.down && UI.selectedGameObject) {
					var slot = UI.selectedGameObject.GetComponentInParent<ShopSlot>();
					if (slot && m_sell.slots.Contains(slot)) {
						SellAllItems(slot);
					}
				}
			}
		}

		if (m_buyWindow.open) {
			m_buyWindow.ManualUpdate(dt);
		} else if (m_sellWindow.open) {
			m_sellWindow.ManualUpdate(dt);
		}
	}

	void UpdateScroll(Tab tab, ScrollRect scrollRect, float dt) {
		var currentSelected = UI.selected;
		// Keeps focus inside the visible tab. If the selection is elsewhere, the last selection is
		// restored when it belongs to this tab, and otherwise the first slot is selected.
		if (!currentSelected || currentSelected.GetComponentInParent<ScrollRect>() != scrollRect) {
			if (m_lastSelected && m_lastSelected.GetComponentInParent<ScrollRect>() == scrollRect) {
				UI.Select(m_lastSelected);
			} else {
				tab.SelectFirst();
			}
		}
		tab.autoScroll.Update(dt);
	}

	void OnItemBought(IEvent e) {

		if (!open || !m_hero || e.receiver != m_hero.instanceID) {
			return;
		}

		var data = e.As<QHEvents.ItemBoughtParams>();
		var slot = m_buy.activeSlot;
		if (!slot || data == null) {
			return;
		}

		// The event's own item, such as a new instance, is preferred over the slot's store item.
		// That item then flies from the slot to the backpack and may gain sell and upgrade slots.
		var gi = data.gameItem ? data.gameItem : slot.gameItem;

		AddResourceAnim(gi, data.amount, slot.GetItemPos(), _BackpackFlyPoint.position);
		CheckCreateSellSlots(gi);
		CheckCreateUpgradeSlots(gi);
		m_buy.UpdateSlots();
		m_sell.UpdateSlots();
		m_upgrade.UpdateSlots();
		m_buy.activeSlot = null;
	}

	void OnItemSold(IEvent e) {

		if (!open || !m_sell.enabled || !m_hero || e.receiver != m_hero.instanceID) {
			return;
		}

		var slot = m_sell.activeSlot;
		if (!slot) {
			return;
		}

		var data = e.As<QHEvents.SendItemSoldParams>();
		if (data == null) {
			return;
		}

		foreach (var ip in slot.price.prices) {
			var gi = Shop.GetStoreGameItem(ip.itemID);
			// For example, selling 3 items priced at 5 of a currency sends 15 of that currency
			// flying, split across its tokens.
			var pp = data.amount * ip.amount;							// если предмет есть в рюкзаке, ресурсов может быть несколько
			AddResourceAnim(gi, pp, slot.GetCurrencyPos(ip.itemID), _CurrencyPanel.GetCurrencyPos(ip.itemID));
		}

		m_buy.UpdateSlots();
		m_upgrade.UpdateSlots();

		// A non-upgradable item that is still in the backpack was only partly sold, so its slot
		// stays and is refreshed.
		if (!(slot.gameItem is UpgradableGameItem) && m_hero.backpack.HasItem(slot.gameItem)) {		// all items from backpack
			slot.UpdateSlot();
			return;
		}

		// The neighbour is chosen before removal, because BuildNavigation rewrites these links.
		// The slot above is preferred.
		var selectable = slot.selectable.navigation.selectOnUp ?
			slot.selectable.navigation.selectOnUp :
			slot.selectable.navigation.selectOnDown;

		m_sell.slots.Remove(slot);
		m_slotsPool.RecycleObject(slot);
		m_sell.BuildNavigation();
		UI.Select(selectable);

		// The sold item may also have an upgrade slot, which must go as well.
		CheckDeleteSlots(m_upgrade);
		m_sell.activeSlot = null;
	}

	void OnItemUpgraded(IEvent e) {

		if (!open || !m_upgrade.enabled || !m_hero || e.receiver != m_hero.instanceID) {
			return;
		}

		var slot = m_upgrade.activeSlot;
		if (!slot) {
			return;
		}

		// After an upgrade the slot's price moves on to the next level's price.
		slot.UpdatePrice(GetPrice(slot.gameItem, slot.mode));
		slot.UpdateSlot();
		slot.CreateUpgradeEffect();

		m_buy.UpdateSlots();
		m_sell.UpdateSlots();
		m_upgrade.UpdateSlots();
		m_upgrade.activeSlot = null;

		CheckDeleteSlots(m_sell);
	}

	/// <summary>
	/// Callback for the buy amount window. It sends the chosen amount by item ID and then closes
	/// the window.
	/// </summary>
	void BuyAmount(int amount) {
		if (m_buy.activeSlot == null) {
			return;
		}

		var data = new QHEvents.SendBuyItemParams {
			entityID = m_buy.activeSlot.gameItem.itemID,
			amount = amount
		};
		QHEvents.SendS2S_BuyItem(m_hero.instanceID, data);
		HideBuyWindow();
	}

	void SellAmount(int amount) {
		if (m_sell.activeSlot == null) {
			return;
		}

		var data = new QHEvents.SendSellItemParams {
			entityID = m_sell.activeSlot.gameItem.itemID,
			shopName = m_params.shopName,
			amount = amount
		};
		QHEvents.SendS2S_SellItem(m_hero.instanceID, data);
		HideSellWindow();
	}

	void AddResourceAnim(GameItem gi, int amount, Vector3 startPos3, Vector3 endPos3) {
		var icon = gi.LoadIcon();
		if (!icon) {
			return;
		}

		// Both endpoints are converted from world positions to screen points, then to local points
		// of _FlyEffectParent, which matches the localPosition space that ManualUpdate writes.
		var startPos2 = (Vector2)m_camera.WorldToScreenPoint(startPos3);
		var endPos2 = (Vector2)m_camera.WorldToScreenPoint(endPos3);

		var parent = _FlyEffectParent;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, startPos2, m_camera, out startPos2);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, endPos2, m_camera, out endPos2);

		// Amounts below 4 get one token each, and larger amounts grow logarithmically. An amount
		// of 4 gives 4 tokens, and 10 gives 4 + floor(log base 1.7 of 7) = 4 + 3 = 7. An amount of
		// zero gives no tokens.
		var count = amount < 4 ? amount : 4 + Mathf.FloorToInt(Mathf.Log(amount - 3, 1.7f));		// base: 2 = 8, 1.5 = 11, 1.7 = 9
		var perToken = (float)amount / count;

		// A 90-degree turn about z makes the wobble direction perpendicular to the flight path.
		var rot = Quaternion.AngleAxis(90, Vector3.forward);

		var ramount = amount;
		var perTokenAdd = 0.0f;
		for (int j = 0; j < count; ++j) {
			var t = ObjectCreator.CreateHUDSpriteResource();
			t.sprite = icon;
			t.gameObject.SetActive(false);
			t.transform.SetParent(parent, true);
			t.transform.localScale = Vector3.one;
			
			var anim = new ResourceAnim();
			anim.obj = t.transform;
			anim.fromPos = startPos2;
			anim.to = endPos2;
			anim.ampDir = rot * (anim.to - anim.fromPos).normalized;
			// Start times are staggered by _Delay, and the last token starts first. With 3 tokens
			// and a 0.02 delay the start times are -0.04, -0.02 and 0.
			anim.t = -_ResourceAnimParams._Delay * (count - j - 1);
			anim.phase = pellavel.math.Random.Default.nextFloat * Mathf.PI * 2;
			anim.timePhase = pellavel.math.Random.Default.nextFloat * Mathf.PI * 2;
			anim.amp = pellavel.math.Random.Default.nextFloat * _ResourceAnimParams._Amp;
			anim.resourceID = gi.itemID;

			// Fractions are carried over in perTokenAdd. For amount 10 over 7 tokens, the first
			// six get 1, 1, 2, 1, 2, 1 and the last takes the remaining 2, for a total of exactly
			// 10.
			if (j >= count - 1) {						// last token takes the remainder
				anim.resourceAmount = ramount;
			} else {

				perTokenAdd += perToken;
				if (j == 0 && perTokenAdd < 1) {		// to have at least 1 resource on first anim
					perTokenAdd = 1;
				}
				anim.resourceAmount = Mathf.Min((int)perTokenAdd, ramount);
				if (anim.resourceAmount < 0) {
					anim.resourceAmount = 0;
				}
				perTokenAdd -= anim.resourceAmount;
			}
			ramount -= anim.resourceAmount;
			if (ramount < 0) {
				ramount = 0;
			}

			m_anims.Add(anim);
			m_toDestroy.Add(anim.obj);
		}
	}

	/// <summary>
	/// Token objects are destroyed through m_toDestroy, so clearing m_anims only drops their
	/// records.
	/// </summary>
	void Clear() {
		m_anims.Clear();
		m_toDestroy.ForEach(ObjectHelper.Destroy);
		m_toDestroy.Clear();

		m_buy.slots.ForEach(m_slotsPool.RecycleObject);
		m_buy.slots.Clear();

		m_sell.slots.ForEach(m_slotsPool.RecycleObject);
		m_sell.slots.Clear();

		m_upgrade.slots.ForEach(m_slotsPool.RecycleObject);
		m_upgrade.slots.Clear();

		m_toggles.Clear();
	}

	void ShowBuyWindow(ShopSlot slot) {
		if (!open || slot == null) {
			return;
		}

		UI.ClearSelection();
		_WindowsBack.SetActive(true);

		var maxAmount = App.game.CanBuyItemAmount(m_hero.instanceID, slot.gameItem.itemID);
		// The amount range runs from 1 to CanBuyItemAmount, and the unit price is the first price
		// component. BuyItem sends items with more than one price component directly, so only
		// single-component prices reach this window.
		m_buyWindow.Reset(slot.icon, maxAmount, 1, ((IStorePrice)slot.gameItem.price).prices[0].amount);
		m_buyWindow.OpenWindow();
	}

	void HideBuyWindow() {
		if (!m_buyWindow.open) {
			return;
		}

		_WindowsBack.SetActive(false);
		m_buyWindow.CloseWindow();
		UpdateControlInfoPanel();
		// Focus goes back to the slot that opened the window.
		UI.Select(m_buy.activeSlot.selectable);
	}

	void ShowSellWindow(ShopSlot slot) {
		if (!open || slot == null) {
			return;
		}

		UI.ClearSelection();
		_WindowsBack.SetActive(true);

		var _ = App.game.CanBuyItemAmount(m_hero.instanceID, slot.gameItem.itemID);

		var sellPrice = rpg.game.Shop.CreateSellPrice(slot.gameItem, m_params.shopName);
		// The maximum is the amount the slot holds, and the unit price comes from the sell price
		// for this shop.
		m_sellWindow.Reset(slot.icon, slot.amount, 1, sellPrice.prices[0].amount);
		m_sellWindow.OpenWindow();
	}

	void HideSellWindow() {
		if (!m_sellWindow.open) {
			return;
		}

		_WindowsBack.SetActive(false);
		m_sellWindow.CloseWindow();
		UpdateControlInfoPanel();
		UI.Select(m_sell.activeSlot.selectable);
	}

	bool IsShopItem(GameItem g) {
		return g is Weapon || g is Hat || g is Item;
	}

	/// <summary>
	/// Buy mode uses the item's store price, and sell mode builds a sell price for this shop.
	/// Upgrade mode uses the price of the next level of the upgrade parameter and returns null
	/// whenever any step of that lookup is missing.
	/// </summary>
	IStorePrice GetPrice(GameItem gi, ShopSlot.Mode mode) {

		switch (mode) {
			case ShopSlot.Mode.Buy:
				return gi.price as IStorePrice;
			case ShopSlot.Mode.Sell:
				return rpg.game.Shop.CreateSellPrice(gi, m_params.shopName);
			case ShopSlot.Mode.Upgrade: {
					var uiItem = gi as UpgradableGameItem;
					if (!uiItem) {
						return null;
					}
					var parameter = uiItem.GetParameter(uiItem.upgradeParameterName);
					if (parameter == null) {
						return null;
					}
					var upgrade = parameter.GetUpgrade(uiItem.GetUpgradeIndex(uiItem.upgradeParameterName) + 1);
					if (upgrade == null) {
						return null;
					}
					return upgrade.price as IStorePrice;
				}
		}
		return null;
	}

	/// <summary>
	/// A price is valid if it has any positive component other than item_sc and item_hc. Otherwise
	/// exactly one of those two must be positive. For example, 5 of item_sc is valid, 5 of item_sc
	/// plus 2 of item_hc is not, and an all-zero price is not.
	/// </summary>
	bool IsPriceValid(IStorePrice price) {
		var hasSC = false;
		var hasHC = false;
		var hasPrice = false;

		foreach (var p in price.prices) {
			if (p.amount > 0) {
				switch (p.itemID) {
					case "item_sc":
						hasSC = true;
						break;
					case "item_hc":
						hasHC = true;
						break;
					default:
						hasPrice = true;
						break;
				}
			}
		}

		return hasPrice || ((hasSC || hasHC) && !(hasSC && hasHC));
	}
}

}
