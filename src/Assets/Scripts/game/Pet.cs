/*
 * Exposes a pet's combat and movement values, each read from its row of the Pets table, which Init
 * fetches by item ID when the pet is constructed and again after deserialization.
 */
using System.Runtime.Serialization;

namespace rpg.gameitem {

	[DataContract]
	public class Pet : GameItem {

		/// <summary>
		/// Not saved; Init rebuilds it from the table.
		/// </summary>
		private xlsdata.Pets.Params m_params;

		public override Type type {
			get {
				return Type.Pet;
			}
		}

		public float radius {
			get {
				return m_params.radius;
			}
		}
		public float petHealth {
			get {
				return m_params.health;
			}
		}
		public float protectionHealth {
			get {
				return m_params.protection_health;
			}
		}
		public float fullHealth {
			get {
				// Sum of the two health columns, e.g. 100 health and 50 protection_health give
				// 150.
				return petHealth + protectionHealth;
			}
		}

		public float speed {
			get {
				return m_params.speed;
			}
		}
		public float damage {
			get {
				return m_params.damage;
			}
		}
		public float pushBack {
			get {
				return m_params.push_back;
			}
		}
		public float meleeAttackDistance {
			get {
				return m_params.melee_attack_distance;
			}
		}
		public float rangedAttackDistance {
			get {
				return m_params.ranged_attack_distance;
			}
		}
		public float attackInterval {
			get {
				return m_params.attack_interval;
			}
		}

		public Pet(string itemID) : base(itemID) {
			Init();
		}

		private Pet() {}
		protected override void OnDeserialized() {
			Init();
		}

		private void Init() {
			m_params = GameParamManager.GetPet(itemID);
		}
	}
}
