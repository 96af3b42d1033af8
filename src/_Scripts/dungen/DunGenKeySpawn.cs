/*
 * Places the game item for a DunGen key. It uses this component's own tile-prefixed id and reuses
 * any object the location already has under that id. Otherwise it creates _GameItemID, passing a
 * "drop" parameter looked up by key name. The visual is then instantiated under this transform.
 */
using rpg.gameitem;
using rpg.gameobject;
using rpg.location;

namespace rpg
{
//-----------------------------------------------------------------------------
public class DunGenKeySpawn : DungeonGameItemUID, DunGen.IKeySpawnable
{
	//-----------------------------------------------------------------------------	
	[UnityEngine.SerializeField] string _GameItemID;
    [UnityEngine.SerializeField] DunGenKeyToDrop _KeyToDrop;

	//-----------------------------------------------------------------------------		
	public bool spawned { get; private set; }
    
	//-----------------------------------------------------------------------------	
	public void SpawnKey(DunGen.Key key, DunGen.KeyManager manager)
    {
        // Both a key-to-drop table and an item id are required; without them, spawned stays false.
        if (!_KeyToDrop || string.IsNullOrEmpty(_GameItemID))
            return;

        string keyLocID = id;
        var location = App.game.GetCurrentLocation();

        if (location.IsDeleted(keyLocID))
            return;

        var keyObj = location.GetObject(keyLocID);

        if (keyObj == null)
        {
            // A key with no drop mapping spawns nothing and leaves spawned false.
            string drop = _KeyToDrop.GetDrop(key.Name);
            if (string.IsNullOrEmpty(drop))
                return;

            var gameItem = GameItemManager.CreateGameItem(_GameItemID);
            if (!gameItem)
                return;

            var locParams = new LocationObjectParams();
            locParams.Set("drop", drop);
            keyObj = location.AddRuntimeObject(gameItem, new rpg.game.Transformation(transform), locParams, keyLocID);
        }

        if (keyObj != null)
        {
            var gameItem = keyObj.gameItem;
            if (!gameItem)
                return;

            // The location object's loid is used here, while the door uses its tile id.
            var go = gameItem.InstantiateGIObject(keyObj.loid, keyObj.transform, false);

            if (go)
            {
                go.transform.SetParent(transform, true);
                var gp = go.GetComponent<DunGen.GlobalProp>();
                if (gp)
                    UnityEngine.Object.DestroyImmediate(gp);
            }
        }

        // Reached only when no early return fired, including when AddRuntimeObject returned null.
        spawned = true;
    }
}
//-----------------------------------------------------------------------------
} //namespace rpg
