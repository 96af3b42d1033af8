/*
 * Gives one interactable object read-only access to its row of the Interactables table by item ID.
 * Init looks the row up in GameParamManager, both in the public constructor and after
 * deserialization, so every property reads from that cached row.
 */
using System.Runtime.Serialization;

namespace rpg.gameitem {

	// An object of a location the hero interacts with; interactableType picks its behaviour.
	[DataContract]
	public class Interactable : GameItem {

		/// <summary>
		/// Not a data member, so it is not saved; Init fills it again from the table.
		/// </summary>
		private xlsdata.Interactables.Params m_params;

		public override Type type {
			get {
				return Type.Interactable;
			}
		}

		public string interactableType {
			get {
				return m_params.type;
			}
		}
		public string neededItem {
			get {
				return m_params.needed_item;
			}
		}
		public float duration {
			get {
				return m_params.duration;
			}
		}
		public float cooldown {
			get {
				return m_params.cooldown;
			}
		}
		public float health {
			get {
				return m_params.health;
			}
		}
		public float radius {
			get {
				return m_params.radius;
			}
		}
		public float value {
			get {
				return m_params.value;
			}
		}
		public float value2 {
			get {
				return m_params.value2;
			}
		}

		public Interactable(string itemID) : base(itemID) {
			Init();
		}

		private Interactable() {}
		protected override void OnDeserialized() {
			Init();
		}

		private void Init() {
			m_params = GameParamManager.GetInteractable(itemID);
		}
	}
}
