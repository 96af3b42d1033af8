/*
 * Holds the objects of one location by loid. It turns them into a save state that records only
 * differences from the location's initial data, and restores them from such a state. Init applies
 * a LocationState to the deserialized objects, then initializes every object and registers
 * behaviors that need per-frame updates. GetState compares each object with a pristine Location to
 * build the next state. AddRuntimeObject and DeleteObject keep the object map, the deleted-loid
 * list and the update list in step, and Update ticks the registered behaviors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using pellavel;
using UnityEngine;

namespace rpg.location
{
    /// <summary>
    /// Saved difference of a location: loids of removed base objects and, per loid, either a whole
    /// runtime object or a change record from LocationObject.GetChanges.
    /// </summary>
    public class LocationState
    {
        public string[] deletedObjects;
        public Dictionary<string, LocationObject> objects;
        public object customData;
    }

    [DataContract]
    public class Location : ILocation
    {
        [DataMember]
        private Dictionary<string, LocationObject>     objects = new Dictionary<string, LocationObject>(128);
        private List<string>                            m_deletedObjects = new List<string>(128);
        private List<IUpdatable>                        m_updatables = new List<IUpdatable>(128);

        private string  m_locationID;
        [DataMember]
        public game.Transformation startPosition { get; set; }
        [DataMember]
        public game.Transformation[] startPositions { get; set; }

        //////////////////////////////////////////////////////////////////////////
        public void Init(string locationID, LocationState state)
        {
            // AOT AHEAD CALL
            game.AotHelper.EnsureDictionary<string, LocationObject>();
            m_locationID = locationID;

            // A non-null state must have non-null deletedObjects and objects, as both are iterated
            // unchecked; deletions are applied first, so a change record for a deleted base loid
            // finds nothing to update.
            if (state != null)
            {
                m_deletedObjects.AddRange(state.deletedObjects);
                foreach (string loid in state.deletedObjects)
                {
                    if (objects.ContainsKey(loid))
                        objects.Remove(loid);
                }

                foreach(KeyValuePair<string, LocationObject> kv in state.objects)
                {
                    LocationObject lo = kv.Value;
                    string loid = kv.Key;
                    LocationObject currentLocationObject;
                    // A saved object missing from the base data is restored only if it was created
                    // at runtime; otherwise the record is discarded.
                    if (objects.TryGetValue(loid, out currentLocationObject) == false)
                    {
                        if (lo.runtime)
                            objects[loid] = lo;
                    }
                    else
                    {
                        currentLocationObject.ApplyChanges(lo);
                    }
                }
            }
            // Runs after all changes are merged, so replaced behaviors and restored runtime
            // objects are the ones initialized; each call registers every updatable behavior
            // again.
            foreach (KeyValuePair<string, LocationObject> kv in objects)
                InitObject(kv.Value, kv.Key, null);
        }
        public Dictionary<string, LocationObject> GetObjects()
        {
            // Returns the live map, so edits through it skip the deleted-list and update-list
            // bookkeeping.
            return objects;
        }
        public LocationState GetState(Location initialState)
        {
            if (initialState == null)
                return null;

            LocationState state = new LocationState();
            state.deletedObjects = m_deletedObjects.ToArray();

            Dictionary<string, LocationObject> changed = new Dictionary<string, LocationObject>();
            foreach(KeyValuePair<string, LocationObject> kv in objects)
            {
                // GetChanges yields null for unchanged objects and for Hero, Hat, Shield and
                // Weapon items, the whole object for runtime objects or loids absent from the
                // initial data, and a partial record otherwise; only non-null results are kept.
                LocationObject changes = kv.Value.GetChanges(initialState.GetObjectInt(kv.Key));
                if (changes != null)
                    changed.Add(kv.Key, changes);
            }
            state.objects = changed;
            return state;
        }

        public ILocationObject GetObject(string loid)
        {
            return GetObjectInt(loid);
        }
        public bool Exist(string loid)
        {
            return objects.ContainsKey(loid);
        }
        public T GetBehavior<T>(string loid) where T : class
        {
            LocationObject lo = GetObjectInt(loid);
            return lo != null ? lo.behavior as T : default(T);
        }
        public T GetGameItem<T>(string loid) where T : gameitem.GameItem
        {
            LocationObject lo = GetObjectInt(loid);
            return lo != null ? lo.gameItem as T : default(T);
        }
        public ILocationObject[] GetRuntimeObjects()
        {
            return objects.Values.Where(lo => lo.runtime).ToArray();
        }
        public bool IsDeleted(string loid)
        {
            return m_deletedObjects.Contains(loid);
        }

        //////////////////////////////////////////////////////////////////////////
        public ILocationObject AddRuntimeObject(gameitem.GameItem gameItem, game.ITransformation transform, LocationObjectParams param = null, string loid = null)
        {
            return AddObject(gameItem, transform, param, loid);
        }
        private LocationObject AddObject(gameitem.GameItem gameItem, game.ITransformation transform, LocationObjectParams param, string loid)
        {
            if (!gameItem)
                return null;
            if (string.IsNullOrEmpty(loid))
                loid = gameItem.instance ? gameItem.instanceID : game.UniqueIDGenerator.GenerateID();

            LocationObject lo = GetObjectInt(loid);
            // The very same item object under an existing loid returns the existing entry; a
            // different item under that loid is refused with an error.
            if (lo != null)
            {
                if (lo.gameItem == gameItem)
                    return lo;
                Error("already contains loid=", loid, " with different object " + lo.gameItem.itemID + ". new object " + gameItem.itemID);
                return null;
            }

            lo = new LocationObject();
            lo.transform = transform.asTransformation;
            lo.runtime = true;
            // SetGameItem chooses the behavior from the item type, and InitObject must follow so
            // that behavior is initialized and, if needed, registered for updates.
            lo.SetGameItem(gameItem);

            InitObject(lo, loid, param);
            objects.Add(loid, lo);

            // Re-adding a base loid that was deleted takes it off the deleted list, so the next
            // state no longer reports it removed.
            int index = m_deletedObjects.IndexOf(loid);
            if (index != -1)
                m_deletedObjects.RemoveAt(index);
            return lo;
        }
        public void DeleteObject(string loid)
        {
            LocationObject lo = GetObjectInt(loid);
            if (!lo)
            {
                Error("location does not contain object with loid ", loid);
                return;
            }
            // Only base objects are recorded as deleted, and only once; a runtime object just
            // leaves the map and so the next state.
            if (lo.runtime == false && m_deletedObjects.Contains(loid) == false)
                m_deletedObjects.Add(loid);
            objects.Remove(loid);
            // The behavior is deinitialized and removed from the update list so Update stops
            // ticking it.
            if (lo.behavior)
                lo.behavior.Deinit();

            IUpdatable updatable = lo.behavior as IUpdatable;
            if (updatable != null)
                m_updatables.Remove(updatable);
        }
        public void Update(float dt)
        {
            foreach(IUpdatable u in m_updatables)
            {
                u.Update(dt);
            }
        }

        public void SetObjectState_Active(string loid, bool active)
        {
            LocationObject lo = GetObjectInt(loid);
            if (lo)
                lo.active = active;
        }
        public void SetObjectState_Transform(string loid, game.Transformation t, bool force = false)
        {
            LocationObject lo = GetObjectInt(loid);
            if (lo)
                lo.UpdateState_Transformation(t, force);
        }
        public ILocationObject[] GetAllLocationObjects()
        {
            return objects.Values.ToArray();
        }
        public void ForEach(Action<ILocationObject> a)
        {
            foreach (KeyValuePair<string, LocationObject> kv in objects)
                a(kv.Value);
        }
        
        //////////////////////////////////////////////////////////////////////////
        private void InitObject(LocationObject lo, string loid, LocationObjectParams param)
        {
            lo.Init(loid, param);
            IUpdatable updatable = lo.behavior as IUpdatable;
            // needUpdate is read only here, at initialization; a behavior that needs updates later
            // is not added.
            if (updatable != null && updatable.needUpdate)
                m_updatables.Add(updatable);
        }
        private LocationObject GetObjectInt(string loid)
        {
            // Null or empty loids count as missing, which also avoids Dictionary's exception for a
            // null key.
            if (string.IsNullOrEmpty(loid))
                return null;

            LocationObject lo;
            objects.TryGetValue(loid, out lo);
            return lo;
        }
        private void Error(params object[] p)
        {
            // Prefixes the caller's parts with "Location ", the location ID and ":".
            LOG.Error(pellavel.utils.Array.AddToBegin<object>(p, new object[] { "Location ", m_locationID, ":" }));
        }
    }

    [DataContract]
    public class LocationInfo
    {
        [DataMember]
        public int  secretCount { get; private set; }

        public static string GetLocationInfoPath(string locationID)
        {
            // For "forest" this yields "Locations/forest.info".
            return "Locations/" + locationID + ".info";
        }
    }
}
