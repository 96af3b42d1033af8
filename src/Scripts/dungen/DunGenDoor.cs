/*
 * Spawns the door for a DunGen lock as a game item tied to the current location. The door takes
 * its id from the parent's DungeonGameItemUID. It reuses any object the location already holds
 * under that id; otherwise it builds a new one from the first _Doors entry whose key name matches.
 * Either way it then instantiates the door's visual under this transform.
 */
using rpg.gameitem;
using rpg.gameobject;
using rpg.game;
using rpg.location;

namespace rpg
{
//-----------------------------------------------------------------------------
public class DunGenDoor : DungeonGameItemUID, DunGen.IKeyLock
{
	//-----------------------------------------------------------------------------	
    [System.Serializable]
    class Door
    {
        public UnityEngine.GameObject _DoorPrefab;
        public string                 _Key = "";
    }

	//-----------------------------------------------------------------------------		
    [UnityEngine.SerializeField] Door[] _Doors;
	
    //-----------------------------------------------------------------------------	
    public void OnKeyAssigned(DunGen.Key key, DunGen.KeyManager manager)
    {
        // The id comes from the parent's DungeonGameItemUID, not from this component, so the door
        // needs a parent transform carrying one; without it, an error is logged and no door
        // appears.
        var parent = transform.parent.GetComponent<DungeonGameItemUID>();
        if (parent == null)
        {
            pellavel.LOG.ErrorF("DunGenDoor: parent has no DungeonGameItemUID name={0}", name);
            return;
        }

        string locid = parent.id;
        SetID(locid);
        
        var location = App.game.GetCurrentLocation();

        // An id the location marks as deleted gets no door, neither restored nor created.
        if (location.IsDeleted(locid))
            return;

        var doorObj = location.GetObject(locid);

        if (doorObj == null)
        {
            // Only reached when the location has no saved object for this id; the first entry with
            // a matching _Key and a prefab whose GameItemObject yields a game item wins.
            foreach (var d in pellavel.utils.Array.GetNonNull(_Doors))
            {
                if (d._Key == key.Name && d._DoorPrefab)
                {
                    var gpobj = d._DoorPrefab.GetComponent<GameItemObject>();

                    if (gpobj)
                    {
                        var doorItem = GameItemManager.CreateGameItem(gpobj.itemID);
                        if (doorItem)
                        {
                            doorObj = location.AddRuntimeObject(doorItem, new Transformation(transform), null, locid);
                            break;
                        }
                    }
                }
            }
        }

        if (doorObj != null)
        {
            var gameItem = doorObj.gameItem;
            if (!gameItem)
                return;

            // The visual keeps its world pose when reparented under the door, and any
            // DunGen.GlobalProp on it is destroyed at once.
            var go = gameItem.InstantiateGIObject(locid, doorObj.transform, false);
            
            if (go)
            {
                go.transform.SetParent(transform, true);
                var gp = go.GetComponent<DunGen.GlobalProp>();
                if (gp)
                    UnityEngine.Object.DestroyImmediate(gp);
            }
        }
    }   
}
//-----------------------------------------------------------------------------
} //namespace rpg
