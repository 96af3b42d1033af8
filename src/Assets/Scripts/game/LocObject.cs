using System.Runtime.Serialization;

namespace rpg.gameitem {

	// An object placed in a location with no table of its own: its item ID names its prefab.
	[DataContract]
	public class LocObject : GameItem {

		public override Type type {
			get {
				return Type.LocObject;
			}
		}

		public LocObject(string itemID) : base(itemID) {}

		private LocObject() {}
	}
}
