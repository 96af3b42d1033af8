/*
 * Represents one object placed in a location: its transform, active flag, game item and the
 * behavior derived from that item. For DataContract serialization, _OnSerializing copies the item
 * and behavior into short private fields, storing each whole or just by ID. _OnDeserialized
 * rebuilds them from those fields. GetChanges and ApplyChanges form the diff pair used by location
 * save states: the first builds a sparse record against the initial object, and the second merges
 * such a record back before Location initializes the object.
 */
using System;
using System.Runtime.Serialization;
using pellavel;
using UnityEngine;

namespace rpg.location
{
    [DataContract]
    public class LocationObject : ILocationObject
    {
        /// <summary>
        /// True only on records built by GetChanges, which forces item and behavior to be
        /// serialized whole.
        /// </summary>
        [DataMember]
        public bool isChanges { get; private set; }
        /// <summary>
        /// Holds the inverse of active, so the default false deserializes as an active object.
        /// </summary>
        [DataMember]
        private bool ia;
        public string loid { get; private set; }

        [DataMember]
        private game.Transformation t;
        public bool active { get { return !ia; } set { ia = !value; } }
        public bool runtime { get { return rt; } set { rt = value; } }
        [DataMember]
        private gameitem.GameItem gi;
        /// <summary>
        /// Item ID written instead of gi when the item itself need not be saved; _OnDeserialized
        /// recreates the item from it.
        /// </summary>
        [DataMember]
        private string iid;
        /// <summary>
        /// The behavior is written into one of four slots by runtime type: HP, Enemy and Spawn have
        /// their own, and every other behavior goes in b.
        /// </summary>
        [DataMember]
        private Behavior b;
        [DataMember]
        private HP bhp;
        [DataMember]
        private Enemy be;
        [DataMember]
        private Spawn bs;

        /// <summary>
        /// Tolerances passed to IsSamePositionXZ and IsSamePositionY in GetChanges; movement within
        /// them is not treated as a change.
        /// </summary>
        public const float SAME_POSITION_DELTA = 0.01f;
        public const float SAME_HEIGHT_DELTA = 0.3f;
        [DataMember]
        private bool rt;

        public game.Transformation transform { get { return t; } set{ t = value; } }
        game.ITransformation ILocationObject.transform { get { return transform; } }
        /// <summary>
        /// Not a data member; gi carries the item through serialization.
        /// </summary>
        public gameitem.GameItem gameItem { get; private set; }
        public Behavior behavior { get; private set; }
        public BehaviorType behaviorType { get { return behavior ? behavior.type : BehaviorType.None; } }

        //////////////////////////////////////////////////////////////////////////
        public LocationObject GetChanges(LocationObject initialState)
        {
            /// Hero lo can't be serialized
            if (gameItem)
            {
                // GetChanges returns no record for Hero, Hat, Shield or Weapon items.
                switch(gameItem.type)
                {
                case gameitem.GameItem.Type.Hero:
                    return null;
                case gameitem.GameItem.Type.Hat:
                case gameitem.GameItem.Type.Shield:
                case gameitem.GameItem.Type.Weapon:
                    return null;
                }
            }

            // Runtime objects and objects with no initial counterpart are returned whole, since
            // there is nothing to diff against.
            if (runtime || initialState == null)
                return this;

            bool transformChanged = !initialState.transform.IsSamePositionXZ(ref t, SAME_POSITION_DELTA) || !initialState.transform.IsSamePositionY(ref t, SAME_HEIGHT_DELTA);
            // With the transform within tolerance, item and behavior absent or unchanged, and the
            // same active flag, nothing is recorded.
            if (transformChanged == false && (gameItem == null || gameItem.changed == false) && (behavior == null || behavior.changed == false) && initialState.active == active)
                return null;

            // The record always carries loid and active, and transform, item and behavior stay
            // null unless changed, which is what ApplyChanges tests; an object that was only
            // switched off yields active false with the rest null.
            LocationObject lo = new LocationObject();
            lo.isChanges = true;
            lo.loid = loid;
            lo.active = active;

            if (transformChanged)
                lo.transform = transform;
            if (gameItem != null && gameItem.changed)
                lo.gameItem = gameItem;
            if (behavior != null && behavior.changed)
                lo.behavior = behavior;

            return lo;
        }
        public void ApplyChanges(LocationObject lo)
        {
            // Active is always taken from the record; the transform is replaced only when present,
            // and item and behavior only when present and of the same type as the current ones.
            active = lo.active;
            if (lo.transform != null)
                transform = lo.transform;

            if (lo.gameItem && lo.gameItem.type == gameItem.type)
                gameItem = lo.gameItem;
            if (lo.behavior && lo.behavior.type == behavior.type)
                behavior = lo.behavior;
        }

        [OnDeserialized]
        private void _OnDeserialized(StreamingContext context)
        {
            // A fully saved item wins; otherwise the item is rebuilt from its ID, giving null when
            // no ID was saved.
            if (gi)
                gameItem = gi;
            else
                gameItem = gameitem.GameItemManager.CreateGameItem(iid);
            // The first filled slot becomes the behavior; if none was saved, SetGameItem derives a
            // fresh behavior from the item type.
            if (b)
                behavior = b;
            else if (bhp)
                behavior = bhp;
            else if (be)
                behavior = be;
            else if (bs)
                behavior = bs;
            if (!behavior)
                SetGameItem(gameItem);
        }
        [OnSerializing]
        private void _OnSerializing(StreamingContext context)
        {
            // Every slot is cleared first so values left from an earlier serialization are not
            // written again.
            bhp = null;
            bs = null;
            be = null;
            b = null;
            if (behavior)
            {
                // A behavior is written only if it needs saving or this is a change record;
                // otherwise it is rebuilt from the item on load.
                if (behavior.needSave || isChanges)
                {
                    if (behavior is HP)
                        bhp = (HP)behavior;
                    else if (behavior is Enemy)
                        be = (Enemy)behavior;
                    else if (behavior is Spawn)
                        bs = (Spawn)behavior;
                    else
                        b = behavior;
                }
            }
            iid = null;
            gi = null;
            if (gameItem)
            {
                // For example, a plain location object that does not need saving is written as its
                // item ID only.
                if (gameItem.needSave || isChanges)
                    gi = gameItem;
                else
                    iid = gameItem.itemID;
            }
        }

        public void Init(string loid, LocationObjectParams p)
        {
            // The behavior receives this object as owner along with the creation parameters.
            this.loid = loid;
            if (behavior)
                behavior.Init(this, p);
        }
        public void SetGameItem(gameitem.GameItem gi)
        {
            // A null item, or a type with no case below such as Item or Weapon, leaves any
            // existing behavior as it was.
            gameItem = gi;
            if (!gameItem)
                return;

            switch(gameItem.type)
            {
            case gameitem.GameItem.Type.HP:          behavior = new HP(); break;
            case gameitem.GameItem.Type.Enemy:       behavior = new Enemy(); break;
            case gameitem.GameItem.Type.Pet:         behavior = new Pet(); break;
            case gameitem.GameItem.Type.Hero:        behavior = new Hero(); break;

            case gameitem.GameItem.Type.LocObject:
                {
                    // Location objects get a behavior only for these three item IDs.
                    switch(gameItem.itemID)
                    {
                    case "locobj_dummy":
                        behavior = new Dummy();
                        break;
                    case "locobj_spawn":
                        behavior = new Spawn();
                        break;
                    case "locobj_drop":
                        behavior = new Drop();
                        break;
                    }
                }
                break;

            case gameitem.GameItem.Type.Interactable:
                // Interactables choose a behavior by their interactableType string, and unknown
                // strings fall back to the plain Interactable behavior.
                switch(gameItem.asInteractable.interactableType)
                {
                case "onetime":
                    behavior = new Interactable_OneTime();
                    break;
                case "torch":
                    behavior = new Interactable_Torch();
                    break;
                case "heal":
                    behavior = new Interactable_Heal();
                    break;
                case "healing_point":
                    behavior = new Interactable_HealingPoint();
                    break;
                case "npc":
                    behavior = new Interactable_NPC();
                    break;
                case "transportable":
                    behavior = new Interactable_Transportable();
                    break;
                case "shop":
                    behavior = new Interactable_Shop();
                    break;
                case "storage":
                    behavior = new Interactable_Storage();
                    break;
                case "movable":
                    behavior = new Interactable_Movable();
                    break;
                case "bomb":
                    behavior = new Interactable_Bomb();
                    break;
                case "explosion":
                    behavior = new Interactable_Explosion();
                    break;
                case "statemachine":
                    behavior = new Interactable_StateMachine();
                    break;
                case "switch":
                    behavior = new Interactable_Switch();
                    break;
                case "door":
                    behavior = new Interactable_Door();
                    break;
                case "gate":
                    behavior = new Interactable_Gate();
                    break;
                case "locationDoor":
                    behavior = new Interactable_LocationDoor();
                    break;
                case "trigger":
                    behavior = new Interactable_Trigger();
                    break;
                case "treasure":
                    behavior = new Interactable_Treasure();
                    break;
                case "exit":
                    behavior = new Interactable_Exit();
                    break;
                case "tomb":
                    behavior = new Interactable_Tomb();
                    break;
                case "platform":
                    behavior = new Interactable_Platform();
                    break;
                default:
                    behavior = new Interactable();
                    break;
                }
                break;
            }
        }
        public void UpdateState_Transformation(game.Transformation t, bool force)
        {
            transform = t;
        }

        /// <summary>
        /// Lets callers write if (lo) as a null check.
        /// </summary>
        public static implicit operator bool(LocationObject r)
        {
            return r != null;
        }
    }
}
