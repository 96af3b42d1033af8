/*
 * Loads an item's row from the Items table by item ID, works out its ItemType from the row's type
 * text and builds its price from the same row; Init runs on construction and again after
 * deserialization.
 */
using System;
using System.Runtime.Serialization;
using pellavel.store;

namespace rpg.gameitem {

	// A stackable item (potions, bombs, torches, resources, coins); its kind and value come from the Items table.
	[DataContract]
	public class Item : GameItem {

		public enum ItemType {
			None,
			Heal,
			Bomb,
			Torch,
			Explosion,
			Trap,
			Craft,
		}

		private xlsdata.Items.Params m_params;
		private Price m_price;

		public override Type type {
			get {
				return Type.Item;
			}
		}

		public override IPrice price {
			get {
				return m_price;
			}
		}

		public ItemType itemType { get; private set; }

		public int itemValue {
			get {
				return m_params != null ? m_params.value : 0;
			}
		}

		public Item(string itemID) : base(itemID) {
			Init();
		}

		private Item() {}
		protected override void OnDeserialized() {
			Init();
		}

		private void Init() {
			m_params = GameParamManager.GetItem(itemID);
			ItemType t;
			// Case-insensitive: "heal" gives Heal, and text naming no member gives None.
			itemType = Enum.TryParse(m_params.type, true, out t) ? t : ItemType.None;
			m_price = GameParamManager.CreatePrice(m_params);
		}
	}
}
