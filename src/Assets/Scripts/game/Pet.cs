using System.Runtime.Serialization;

namespace rpg.gameitem {

	[DataContract]
	public class Pet : GameItem {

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
				return petHealth + protectionHealth;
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
