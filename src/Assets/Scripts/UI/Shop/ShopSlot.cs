/*
 * Shows one shop row: a game item, up to six price entries and the button for the current buy,
 * sell or upgrade mode. Awake builds the item view and a pool of six hidden price entries, so Init
 * must run after it. Init stores the hero, item, callbacks and mode, then calls UpdatePrice and
 * UpdateSlot. UpdateSlot enables the buttons from the entries that UpdatePrice made active, and
 * UpdatePrice also records the currency IDs that GetCurrencyPos uses. The buttons pass this slot
 * to caller-supplied callbacks, and Update polls the UI selection to fire the select and deselect
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using pellavel.store;

using rpg.gameitem;

namespace rpg.ui {
    public class ShopSlot : MonoBehaviour, IPointerDownHandler {
        [Serializable]
        private class Currency {
            public string _ResourceID;
            public RectTransform _Panel;
            public Text _Price;
            public Image _Icon;
        }

        [SerializeField] private Text _Name;

        [SerializeField] private RectTransform _Prices;

        [SerializeField] private RectTransform _ItemSlot;
        [SerializeField] private Text _ItemAmount;

        [SerializeField] private Button _BuyButton;
        [SerializeField] private Button _SellButton;

        [SerializeField] private Button _SellAllButton;
        [SerializeField] private GameObject _SellAllButtonObject;

        [SerializeField] private Button _UpgradeButton;

        [SerializeField] private Color _EnoughColor;
        [SerializeField] private Color _InsufficientColor;

        [SerializeField] private GameObject _MaxUpgradeLevel;

        [SerializeField] private AutoEffect _UpgradeEffect;
        [SerializeField] private Transform _UpgradeEffectPoint;

        [SerializeField] private UnityEvent _SelectActions;
        [SerializeField] private UnityEvent _DeselectActions;

        private Action<ShopSlot> m_action;
        private Action<ShopSlot> m_alternativeAction;

        private UISlot m_slot;
        private UIItem m_item;

        private Hero m_hero;

        /// <summary>
        /// Fixed pool filled in Awake; entries are hidden or reused, never added or removed later.
        /// </summary>
        private List<UIItemPrice> m_prices = new List<UIItemPrice>();
        /// <summary>
        /// Item IDs of the shown price entries, in pool order, so position i here matches
        /// m_prices[i].
        /// </summary>
        private List<string> m_priceIDs = new List<string>();

        public GameItem gameItem { get; private set; }
        public int amount { get; private set; }

        public IStorePrice price { get; private set; }
        public Sprite icon { get { return m_item.icon; } }

        public Mode mode { get; private set; }

        public Selectable selectable { get { return GetButton(); } }

        private bool m_selected;

        private void Awake() {
            Localization.LocalizeUI(gameObject);

            m_slot = ObjectCreator.CreateSlot();
            m_slot.SetSlotType(UISlot.SlotType.Shop);
            m_slot.transform.SetParent(_ItemSlot, false);

            m_item = ObjectCreator.CreateSlotItem();
            m_item.transform.SetParent(m_slot.transform);

            // The pool size caps how many currencies a slot can show.
            for (int i = 0; i < 6; i++) {
                UIItemPrice price = ObjectCreator.CreateItemPrice();

                price.gameObject.SetActive(false);
                price.transform.SetParent(_Prices, false);

                m_prices.Add(price);
            }
        }

        /// <summary>
        /// UpdatePrice must run before UpdateSlot, because UpdateSlot's affordability check reads
        /// which price entries are active.
        /// </summary>
        public void Init(Hero hero, GameItem gameItem, Action<ShopSlot> action, Action<ShopSlot> alternativeAction, IPrice price, Mode mode) {
            m_hero = hero;

            this.gameItem = gameItem;

            m_action            = action;
            m_alternativeAction = alternativeAction;

            this.mode = mode;

            // The item view always shows an amount of 1; the backpack count is shown separately in
            // _ItemAmount.
            m_item.Init((RectTransform)null, hero, this.gameItem, 1);
            m_slot.SetItem(m_item);

            UpdatePrice(price);
            UpdateSlot();
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
            UI.ForceSelect(selectable);
        }

        /// <summary>
        /// Links this row's buttons to the row above in both directions; passing null clears only
        /// the upward links. A sell-all button links to the other row's sell-all button when that
        /// one is visible, otherwise to the other row's main button.
        /// </summary>
        public void SetupNavigation(ShopSlot up) {
            Button button = GetButton();

            if(!up) {
                NavigationBuilder.SetUp(button, null);
                NavigationBuilder.SetUp(_SellAllButton, null);
                return;
            }

            Button     upButton = up.GetButton();

            NavigationBuilder.SetUp(button, upButton);
            NavigationBuilder.SetUp(_SellAllButton, up._SellAllButtonObject.activeSelf ? up._SellAllButton : upButton);

            NavigationBuilder.SetDown(upButton, button);
            NavigationBuilder.SetDown(up._SellAllButton, _SellAllButtonObject.activeSelf ? _SellAllButton : button);
        }

        public void UpdatePrice(IPrice price) {
            // A price that is not an IStorePrice becomes null and leaves every entry hidden.
            this.price = price as IStorePrice;

            m_prices.ForEach(p => p.gameObject.SetActive(false));
            m_priceIDs.Clear();

            if(this.price == null)
                return;

            bool sell  = mode == Mode.Sell;
            int  index = 0;

            // Entries whose item cannot be created or whose amount is zero are skipped without
            // using a pool slot. For example, prices [gold 10, gem 0, wood 5] fill entries 0 and 1
            // with gold and wood, and m_priceIDs becomes [gold, wood].
            for(int i = 0; i < Mathf.Min(this.price.prices.Length, m_prices.Count); i++) {
                IItemPrice  p         = this.price.prices[i];
                UIItemPrice itemPrice = m_prices[index];

                GameItem item = GameItemManager.CreateGameItem(p.itemID);
                if(!item || p.amount == 0)
                    continue;

                itemPrice.Init(m_hero, item, p.amount, sell);
                itemPrice.gameObject.SetActive(true);
                m_priceIDs.Add(p.itemID);

                index++;
            }
        }

        public void UpdateSlot() {
            _BuyButton.interactable = false;

            amount = m_hero.backpack.GetAmount(gameItem);

            bool upgradable = gameItem is UpgradableGameItem;

            _BuyButton.gameObject.SetActive(mode == Mode.Buy);
            _SellButton.gameObject.SetActive(mode == Mode.Sell);
            // Sell-all appears only when selling a non-upgradable item the hero holds more than
            // one of.
            _SellAllButtonObject.SetActive(mode == Mode.Sell && !upgradable && amount > 1);
            _UpgradeButton.gameObject.SetActive(mode == Mode.Upgrade);

            if(m_slot)
                m_slot.item.UpdateItem();

            _Name.text = gameItem.title;
            _ItemAmount.gameObject.SetActive(mode == Mode.Sell && !upgradable);

            if(!upgradable)
                _ItemAmount.text = amount.ToString();

            m_prices.ForEach(p => p.UpdatePrice());

            // Hidden entries are ignored, so a slot with no shown prices counts as affordable.
            bool enough = m_prices.Count > 0 && m_prices.All(p => p.enough || !p.gameObject.activeSelf);

            UpgradableGameItem upgrade    = gameItem as UpgradableGameItem;
            // The last upgrade level is reached when the index is one below the count. For
            // example, with upgradeCount 3, index 2 gives 2 + 1 == 3.
            bool               maxUpgrade = mode == Mode.Upgrade && upgrade && upgrade.upgradeIndex + 1 == upgrade.upgradeCount;

            _BuyButton.interactable     = enough;
            _UpgradeButton.interactable = enough && !maxUpgrade;
            _MaxUpgradeLevel.SetActive(maxUpgrade);
        }

        public void CreateUpgradeEffect() {
            AutoEffect.Create(_UpgradeEffect, _UpgradeEffectPoint, _UpgradeEffectPoint);
        }

        /// <summary>
        /// Buy, Sell and Upgrade all invoke the same callback; the slot's mode tells the caller
        /// which action it means.
        /// </summary>
        public void Buy() {
            m_action?.Invoke(this);
        }

        public void Sell() {
            m_action?.Invoke(this);
        }

        /// <summary>
        /// The only entry point for the alternative callback.
        /// </summary>
        public void SellAll() {
            m_alternativeAction?.Invoke(this);
        }

        public void Upgrade() {
            m_action?.Invoke(this);
        }

        public Vector3 GetItemPos() {
            return _ItemSlot.position;
        }

        /// <summary>
        /// Returns Vector3.zero when the currency is not among the shown entries. For example, with
        /// m_priceIDs [gold, wood], asking for wood returns the position of entry 1.
        /// </summary>
        public Vector3 GetCurrencyPos(string currencyID) {
            int index = m_priceIDs.IndexOf(currencyID);

            if(index < 0 || index >= m_prices.Count)
                return Vector3.zero;

            return m_prices[index].currencyPos;
        }

        /// <summary>
        /// Runs every frame. The select and deselect events fire once per change of state, and
        /// selecting either the mode button or the sell-all button counts as selecting this slot.
        /// </summary>
        private void Update() {
            Selectable current = UI.selected;

            if(current && (current == selectable || current == _SellAllButton)) {
                if(!m_selected) {
                    _SelectActions.Invoke();
                    m_selected = true;
                }
            }
            else if(m_selected) {
                _DeselectActions.Invoke();
                m_selected = false;
            }
        }

        /// <summary>
        /// Returns null for a mode without a case, so navigation and selection then act on null.
        /// </summary>
        private Button GetButton() {
            switch(mode) {
                case Mode.Buy:     return _BuyButton;
                case Mode.Sell:    return _SellButton;
                case Mode.Upgrade: return _UpgradeButton;

                default:           return null;
            }
        }

        public enum Mode {
            Buy, Sell, Upgrade
        }
    }
}
