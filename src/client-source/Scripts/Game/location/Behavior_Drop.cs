/*
 * Holds an item and an amount lying on the ground, and moves them to and from the serialized
 * fields around saving and loading. Before saving, an item that needs saving itself is written
 * whole, and any other item is written only by its ID. After loading, the item is taken back or
 * created again from that ID. The drop is saved only while it has an item and a positive amount.
 */
using UnityEngine;
using rpg.game;
using pellavel;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	public class Drop : Behavior
	{
		[DataMember]
		GameItem			dgi;
		[DataMember]
		string				dgid;
		[DataMember]
		int					da;
		[DataMember]
		bool				spi;
    public override BehaviorType type { get { return BehaviorType.Drop; } }
		public override bool needSave { get { return dropItem && dropAmount > 0; } }

		public GameItem dropItem { get; private set; }
		public int dropAmount { get; private set; }
		public bool showPickedItem { get { return spi; } private set { spi = value; } }

		public void SetDrop(GameItem gameItem, int amount, bool _showPickedItem = false)
		{
			dropItem = gameItem;
			dropAmount = amount;
			showPickedItem = _showPickedItem;
		}
		// serialization
		[OnDeserialized]
    void _OnDeserialized (StreamingContext context)
		{
			if(dgi) {
				dropItem = dgi;
			} else {
				dropItem = GameItemManager.CreateGameItem(dgid);
			}
			// The amount is saved one lower and restored one higher, so a stack of 3 is written as
			// 2 and read back as 3, and a default 0 reads back as 1.
			dropAmount = da + 1;
  	}

  	[OnSerializing]
    void _OnSerializing (StreamingContext context)
    {
			dgi = null;
			dgid = null;
			da = 0;
			if(dropItem) {
				if(dropItem.needSave) {
					dgi = dropItem;
				} else {
					dgid = dropItem.itemID;
				}
				da = dropAmount - 1;
			}
  	}
	}
}
