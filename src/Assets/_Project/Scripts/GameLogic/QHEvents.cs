/*
 * Gives every game event a typed sender, and builds a compact binary codec for the event payload
 * classes. Every Send method forwards to the single sendEvent delegate with an event type from
 * QHEventType, an id string and a payload. The static constructor reflects over the public classes
 * nested directly in QHEvents. For each one it records a write action and a read action per
 * supported public field, ordered by field name. It then sorts the classes by name so that each
 * class's list index becomes its serialization token. GetSerializationToken picks that token,
 * SerializeParameter writes the token byte and the fields, and DeserializeParameter reads them
 * back in the same order, so sendEvent must be assigned before any sender runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using rpg.gameitem;
using rpg.gameobject;
using Hero = rpg.gameitem.Hero;
using pellavel;



#pragma warning disable 0219
#pragma warning disable 0168



namespace rpg.game
{
    /// <summary>
    /// Keeps two kinds of shared state: the assignable sendEvent delegate, and the two
    /// serialization tables that the static constructor fills once and never changes afterwards.
    /// </summary>
    public static class QHEvents
    {
        /// <summary>
        /// Every Send method calls this delegate directly with no null check, so a send made before
        /// it is assigned throws NullReferenceException. The first argument is a receiver, sender
        /// or object id, and several senders pass null there. The payload may be a nested params
        /// object, a string, a boxed bool, int, float or enum value, or null.
        /// </summary>
        public static Action<string, QHEventType, object> sendEvent;


      #region Serialization

        /// <summary>
        /// Codec for one payload class. The write list and the read list hold one action per
        /// supported field in the same order, so a read consumes exactly the bytes that the
        /// matching write produced.
        /// </summary>
        private class SerializationData
        {
            public Type                           type;
            /// <summary>
            /// Each writer gets the payload instance and the buffer, reads its field by reflection
            /// and appends that field's encoding.
            /// </summary>
            public List<Action<object, ByteStreamBuffer>> serializationActions   = new List<Action<object, ByteStreamBuffer>>();
            /// <summary>
            /// Each reader takes the next value from the buffer and stores it into the field of an
            /// instance that DeserializeParameter has already created.
            /// </summary>
            public List<Action<object, ByteStreamBuffer>> deserializationActions = new List<Action<object, ByteStreamBuffer>>();
        }


        /// <summary>
        /// After the sort in the static constructor, the position in this list is the serialization
        /// token.
        /// </summary>
        private static List<SerializationData> m_serializable;
        /// <summary>
        /// Maps the exact runtime type to its token. A subclass only matches its own entry, never
        /// the entry of its base class.
        /// </summary>
        private static Dictionary<Type, int> m_typesToIndex;


        /// <summary>
        /// Runs once, before QHEvents is first used, so the reflection cost is paid on the first
        /// send or token lookup.
        /// </summary>
        static QHEvents()
        {
            m_serializable = new List<SerializationData>();
            m_typesToIndex = new Dictionary<Type, int>();

            // Only types nested directly in QHEvents are returned. DropItemParams.DropType and
            // ItemDroppedParams.Flags sit one level deeper and are never registered, and the
            // private SerializationData is left out by the Public flag.
            foreach (var c in typeof(QHEvents).GetNestedTypes(BindingFlags.Public))
            {

                // Nested structs, enums and interfaces get no codec and no token.
                if (!c.IsClass)
                    continue;


                var sd = new SerializationData();
                sd.type = c;


                // The Public and Instance flags also return public fields inherited from a base
                // class, so subclasses of CustomEventParams carry eventName as well. Constants
                // such as DialogSpeechParams.HERO_ID and properties such as actorHero are not
                // picked up. Sorting by name makes the wire order independent of declaration
                // order: PutToBackpackParams goes out as amount, gameItem, itemID, type.
                foreach (var field in c.GetFields(BindingFlags.Public | BindingFlags.Instance)
                   .OrderBy(field => field.Name)
                   .ToArray())
                {
                    // Each lambda below captures this per-iteration copy, so each one keeps
                    // pointing at its own field.
                    var fic = field;

                    #region add serialization
                    // The branches compare the declared field type by exact equality. A field
                    // declared as a subclass of a listed type does not match any branch and falls
                    // through to the final else.
                    if (fic.FieldType == typeof(int))
                    {
                        sd.serializationActions.Add((data, buf) => buf.WriteInt((int)fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadInt()));
                    }

                    
                    else if (fic.FieldType == typeof(float))
                    {
                        sd.serializationActions.Add((data, buf) => buf.WriteFloat((float) fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadFloat()));
                    }

                    
                    else if (fic.FieldType == typeof(byte))
                    {
                        sd.serializationActions.Add((data, buf) => buf.WriteByte((byte) fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadByte()));
                    }

                    else if (fic.FieldType == typeof(string))
                    {
                        sd.serializationActions.Add((data, buf) => buf.WriteString((string) fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadString()));
                    }

                    
                    else if (fic.FieldType == typeof(bool))
                    {
                        sd.serializationActions.Add((data, buf) => buf.WriteBool((bool) fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadBool()));
                    }
                    
                    
                    else if (fic.FieldType == typeof(GameItem))
                    {
                        // A GameItem field travels as the string from
                        // Serializer.Serialize_WithTypeName. A null item is written as a null
                        // string.
                        sd.serializationActions.Add((data, buf) => 
                        {
                            var gi = fic.GetValue(data);
                            buf.WriteString(gi != null ? Serializer.Serialize_WithTypeName(gi) : null);
                        });

                        // The string read here goes straight to Serializer.Deserialize, and
                        // whatever it returns is stored in the field.
                        sd.deserializationActions.Add((data, buf) => 
                        {
                            var gi = Serializer.Deserialize(buf.ReadString());
                            fic.SetValue(data, gi);
                        });
                    }
                    

                    else if (fic.FieldType.IsEnum())
                    {
                        // Enum fields share the int encoding, so the stream carries the numeric
                        // value and not the member name. Renumbering or reordering an enum changes
                        // what an existing stream decodes to.
                        sd.serializationActions.Add((data, buf) => buf.WriteInt((int)fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadInt()));
                    }

                    
                    else if (fic.FieldType == typeof(Position))
                    {
                        // Position, Rotation and Transformation each use the buffer's own
                        // dedicated write and read pair.
                        sd.serializationActions.Add((data, buf) => buf.WritePosition((Position)fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadPosition()));
                    }

                    
                    else if (fic.FieldType == typeof(Rotation))
                    {
                        sd.serializationActions.Add((data, buf) => buf.WriteRotation((Rotation)fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadRotation()));
                    }

                    
                    else if (fic.FieldType == typeof(Transformation))
                    {
                        sd.serializationActions.Add((data, buf) => buf.WriteTransformation((Transformation)fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadTransformation()));
                    }

                    
                    else if (fic.FieldType == typeof(object))
                    {
                        // A field declared as object hands its encoding to the buffer's
                        // WriteObject and ReadObject.
                        sd.serializationActions.Add((data, buf) => buf.WriteObject(fic.GetValue(data)));
                        sd.deserializationActions.Add((data, buf) => fic.SetValue(data, buf.ReadObject()));
                    }

                    
                    else
                    {
                        // An unsupported field only gets this log entry and no actions, so it is
                        // never written or read. After deserialization it keeps its default or
                        // initializer value, and the fields around it still line up.
                        LOG.ErrorF("QHEvents: unknown type {0}. parameter type={1}", fic.FieldType.FullName, sd.type.FullName);
                    }
                    #endregion
                }

                // Every public nested class is added, even one with no usable fields, so it still
                // receives a token.
                m_serializable.Add(sd);
            }

            // Tokens follow class names, not declaration order. Adding, removing or renaming a
            // class whose name sorts earlier shifts every later token, so the writing side and the
            // reading side must be built from the same set of classes. string.Compare without
            // options compares using the current culture.
            m_serializable.Sort((r1, r2) => string.Compare(r1.type.Name, r2.type.Name));

            for (var i = 0; i < m_serializable.Count; i++)
            {
                // The class at sorted position i gets token i. For example, if DamageParams sorts
                // first, its payloads are framed with the byte 0.
                m_typesToIndex[m_serializable[i].type] = i;
            }

        }


        /// <summary>
        /// Returns the token for a payload of a registered class, or -1 when the payload has no
        /// codec here.
        /// </summary>
        public static int GetSerializationToken(object data)
        {
            if (data == null)
            {
                // Senders that pass a null payload, such as SendS2S_BackpackFull, land here.
                return -1;
            }

            var t = data.GetType();

            // Boxed value payloads, such as the bool in SendM2A_Activate or the float in
            // SendM2A_Resurrected, stop here with -1.
            if (!t.IsClass)
                return -1;

            int index;
            // A class payload that is not a registered nested type, such as the string passed by
            // many senders, misses the lookup and also gives -1.
            if (!m_typesToIndex.TryGetValue(t, out index))
            {
                return -1;
            }

            return index;
        }


        /// <summary>
        /// Expects a token that GetSerializationToken returned as 0 or more, because the value
        /// indexes the list with no check. The token is written as a single byte in front of the
        /// fields, which is the framing DeserializeParameter expects.
        /// </summary>
        public static void SerializeParameter(int serializationToken, object data, ByteStreamBuffer buf)
        {
            var sd = m_serializable[serializationToken];
            buf.WriteByte((byte)serializationToken);
            // Fields come out in the name-sorted order that the static constructor fixed.
            foreach (var action in sd.serializationActions)
                action(data, buf);
        }


        /// <summary>
        /// Reverses SerializeParameter: reads the one-byte token, creates a fresh instance of that
        /// class and fills its fields in the same order.
        /// </summary>
        public static object DeserializeParameter(ByteStreamBuffer buf)
        {
            var token = buf.ReadByte();
            // A byte is never negative, so only the upper bound is checked. An out-of-range token
            // logs, returns null and leaves the field bytes unread in the buffer.
            if (token >= m_serializable.Count)
            {
                LOG.ErrorF("QHEvents: unknown serialization token {0}", token);
                return null;
            }

            var sd = m_serializable[token];

            // Needs a public parameterless constructor. DialogSpeechParams declares one next to
            // its four-argument constructor, and without it this call would fail for that class.
            var data = Activator.CreateInstance(sd.type);
            // Fields without actions keep the values the constructor gave them.
            foreach (var action in sd.deserializationActions)
                action(data, buf);

            return data;
        }


        #endregion



        /// <summary>
        /// For a present item, sets exactly one of the two outputs. With needSave true, pgi = gi
        /// and pitemID = null. With needSave false, pgi = null and pitemID = gi.itemID.
        /// </summary>
        public static void SetGameItemParameter(GameItem gi, out GameItem pgi, out string pitemID)
        {
            // Both outputs are cleared first, because out parameters must be assigned on every
            // path, including the early return.
            pgi = null;
            pitemID = null;

            // A null item, or one for which GameItem's own ! operator holds, leaves both outputs
            // null.
            if (!gi)
                return;

            if (gi.needSave)
            {
                pgi = gi;
            }
            else
            {
                pitemID = gi.itemID;
            }
        }


      #region ITEM

        public static void SendM2P_PutToBackpack(string heroID, PutToBackpackParams p)
        {
            sendEvent(heroID, QHEventType.M2P_PutToBackpack, p);
        }


        public static void SendS2S_OnPutToBackpack(string heroID, PutToBackpackParams p)
        {
            sendEvent(heroID, QHEventType.S2S_OnPutToBackpack, p);
        }


        public static void SendM2P_TakeFromBackpack(string heroID, TakeFromBackpackParams p)
        {
            sendEvent(heroID, QHEventType.M2P_TakeFromBackpack, p);
        }


        public static void SendS2S_TakenFromBackpack(string heroID, TakeFromBackpackParams p)
        {
            sendEvent(heroID, QHEventType.S2S_TakenFromBackpack, p);
        }


        public static void SendS2S_BackpackFull(string heroID)
        {
            sendEvent(heroID, QHEventType.S2S_BackpackFull, null);
        }


        /// <summary>
        /// The state travels as a bare string payload, which GetSerializationToken maps to -1.
        /// </summary>
        public static void SendM2M_SMSetState(string smLoid, string state)
        {
            sendEvent(smLoid, QHEventType.M2M_SMSetState, state);
        }


        public static void SendM2A_SMStateSet(string smLoid, string state)
        {
            sendEvent(smLoid, QHEventType.M2A_SMStateSet, state);
        }


        /// <summary>
        /// Create leaves either gameItem or itemID null. On the wire the order is amount, gameItem,
        /// itemID, type.
        /// </summary>
        public class PutToBackpackParams
        {
            public Hero.BackpackType type;
            public GameItem  gameItem;
            public string    itemID;
            public int       amount;


            /// <summary>
            /// type and amount are copied as given, with no range check; the item part goes through
            /// SetGameItemParameter.
            /// </summary>
            public static PutToBackpackParams Create(Hero.BackpackType type, GameItem gameItem, int amount)
            {
                var instance = new PutToBackpackParams
                {
                    type = type,
                    amount = amount
                };


                // The out arguments write directly into the new instance's fields.
                SetGameItemParameter(gameItem, out instance.gameItem, out instance.itemID);


                return instance;
            }
        }


        /// <summary>
        /// Identifies the item only by its entityID string and carries no GameItem. The wire order
        /// is amount, entityID, type.
        /// </summary>
        public class TakeFromBackpackParams
        {
            public Hero.BackpackType type;
            public string            entityID;
            public int               amount;
        }


        public static void SendS2S_SwapBackpackSlots(string heroID, SwapBackpackSlotsParams p)
        {
            sendEvent(heroID, QHEventType.S2S_SwapBackpackSlots, p);
        }


        public static void SendS2S_BackpackSlotsSwapped(string heroID, SwapBackpackSlotsParams p)
        {
            sendEvent(heroID, QHEventType.S2S_BackpackSlotsSwapped, p);
        }


        public static void SendS2S_SortBackpackSlots(string heroID, SortBackpackSlotsParams p)
        {
            sendEvent(heroID, QHEventType.S2S_SortBackpackSlots, p);
        }


        /// <summary>
        /// The payload is a boxed BackpackType value rather than a params class, so
        /// GetSerializationToken gives -1 for it.
        /// </summary>
        public static void SendS2S_BackpackSlotsSorted(string heroID, Hero.BackpackType p)
        {
            sendEvent(heroID, QHEventType.S2S_BackpackSlotsSorted, p);
        }


        /// <summary>
        /// Sorted by name, the fields go out as slot1, slot2, type1, type2, and both type fields
        /// use the enum-as-int encoding.
        /// </summary>
        public class SwapBackpackSlotsParams
        {
            public Hero.BackpackType type1;
            public int               slot1;
            public Hero.BackpackType type2;
            public int               slot2;
        }


        /// <summary>
        /// Both fields are enums, so this payload is two ints on the wire: backpackType, then
        /// sortingType.
        /// </summary>
        public class SortBackpackSlotsParams
        {
            public Hero.BackpackType      backpackType;
            public Hero.BackpackSortingType sortingType;
        }
        #endregion



      #region AREA:MAP

        /// <summary>
        /// The id argument is null, and the object loid travels as the payload instead.
        /// </summary>
        public static void SendM2A_TaskSetPointer(string objectLoid)
        {
            sendEvent(null, QHEventType.M2A_TaskSetPointer, objectLoid);
        }


        public static void SendM2A_TaskGot(string nodeID, string description)
        {
            sendEvent(nodeID, QHEventType.M2A_TaskGot, description);
        }


        public static void SendM2A_TaskComplete(string nodeID, string description)
        {
            sendEvent(nodeID, QHEventType.M2A_TaskComplete, description);
        }


        public static void SendM2A_CloseTasks(string nodeID, string npcID)
        {
            sendEvent(nodeID, QHEventType.M2A_CloseTasks, npcID);
        }


        /// <summary>
        /// The id argument is null and only the event name string is sent.
        /// </summary>
        public static void SendM2A_DecorationEvent(string eventName)
        {
            sendEvent(null, QHEventType.M2A_DecorationEvent, eventName);
        }


        #region GameItem


        /// <summary>
        /// Create always copies loid and position, and sets at most one of itemID, gameItem and
        /// hero.
        /// </summary>
        public class GameItemAddedParams
        {
            public string   itemID;
            public bool hero;
            public GameItem gameItem;
            public string   loid;
            public Position position;


            /// <summary>
            /// Unlike SetGameItemParameter, there is no null check here. gi must be non-null, or
            /// reading gi.needSave throws.
            /// </summary>
            public static GameItemAddedParams Create(GameItem gi, string loid, Position position)
            {
                var instance = new GameItemAddedParams()
                {
                    loid = loid,
                    position = position
                };

                // There are three cases. needSave false sets only itemID. needSave true with a
                // type other than Hero sets only gameItem. needSave true with Hero sets only hero
                // = true and leaves itemID and gameItem null.
                if (!gi.needSave)
                {
                    instance.itemID = gi.itemID;
                }
                else if (gi.type != GameItem.Type.Hero)
                {
                    instance.gameItem = gi;
                }
                else
                {
                    instance.hero = true;
                }


                return instance;
            }
        }


        public static void SendM2A_GameItemAdded(GameItemAddedParams p)
        {
            sendEvent(null, QHEventType.M2A_GameItemAdded, p);
        }


        public static void SendS2S_GameItemAdded(GameItemAddedParams p)
        {
            sendEvent(null, QHEventType.S2S_GameItemAdded, p);
        }


        /// <summary>
        /// Deletion sends the loid as the id argument and a null payload.
        /// </summary>
        public static void SendM2A_GameItemDeleted(string loid)
        {
            sendEvent(loid, QHEventType.M2A_GameItemDeleted, null);
        }


        /// <summary>
        /// The Transformation value itself is the payload, with no params wrapper.
        /// </summary>
        public static void SendM2A_Transform(string loid, Transformation transform)
        {
            sendEvent(loid, QHEventType.M2A_Transform, transform);
        }


        /// <summary>
        /// The immune flag is sent as a boxed bool.
        /// </summary>
        public static void SendM2A_EnemySetImmune(string loid, bool immune)
        {
            sendEvent(loid, QHEventType.M2A_EnemySetImmune, immune);
        }


        #endregion


        #region DAMAGE


        /// <summary>
        /// The wire order is damage, damageType, pushBackImpulse, target, targetPointID.
        /// pushBackImpulse uses the Position encoding.
        /// </summary>
        public class HitParams
        {
            public string      target;
            public DamageType  damageType;
            public float       damage;
            public Position    pushBackImpulse;
            public string      targetPointID;
        }


        public static void SendA2A_Hit(string attacker, HitParams p)
        {
            sendEvent(attacker, QHEventType.A2A_Hit, p);
        }


        /// <summary>
        /// Received and blocked amounts are separate floats. The wire order is attacker,
        /// blockedDamage, damageType, pushBackImpulse, receivedDamage, targetPointID.
        /// </summary>
        public class DamageParams
        {
            public string      attacker;
            public float       receivedDamage;
            public float       blockedDamage;
            public DamageType  damageType;
            public Position    pushBackImpulse;
            public string      targetPointID;
        }


        public static void SendS2S_Damaged(string loid, DamageParams p)
        {
            sendEvent(loid, QHEventType.S2S_Damaged, p);
        }


        /// <summary>
        /// The target id is sent as a plain string payload.
        /// </summary>
        public static void SendS2S_SetTarget(string loid, string target)
        {
            sendEvent(loid, QHEventType.S2S_SetTarget, target);
        }


        /// <summary>
        /// Encoded as duration (float) followed by target (string).
        /// </summary>
        public class FreezeParams
        {
            public string      target;
            public float       duration;
        }


        public static void SendA2A_Freeze(string attacker, FreezeParams p)
        {
            sendEvent(attacker, QHEventType.A2A_Freeze, p);
        }


        /// <summary>
        /// The duration travels as a boxed float, not wrapped in FreezeParams.
        /// </summary>
        public static void S2S_SendFrozen(string loid, float duration)
        {
            sendEvent(loid, QHEventType.S2S_Frozen, duration);
        }


        #endregion


        public static void SendM2M_Explode(string loid, string dropperID)
        {
            sendEvent(loid, QHEventType.M2M_Explode, dropperID);
        }


        public static void SendM2A_Exploded(string loid)
        {
            sendEvent(loid, QHEventType.M2A_Exploded, null);
        }


        #region INTERACTABLE

        public static void SendA2M_Interact(string loid, string target)
        {
            sendEvent(loid, QHEventType.A2M_Interact, target);
        }


        public static void SendA2M_StopInteraction(string loid, string target)
        {
            sendEvent(loid, QHEventType.A2M_StopInteraction, target);
        }


        public static void SendM2M_InteractQuest(string loid, string target)
        {
            sendEvent(loid, QHEventType.M2M_InteractQuest, target);
        }


        public static void SendM2A_OnInteraction(string loid, string actorID)
        {
            sendEvent(loid, QHEventType.M2A_OnInteraction, actorID);
        }


        public static void SendM2A_InteractionFailed(string loid, string target)
        {
            sendEvent(loid, QHEventType.M2A_InteractionFailed, target);
        }


        /// <summary>
        /// progress is a byte, so it holds 0 to 255 and takes one byte on the wire.
        /// </summary>
        public class InteractionProgressParams
        {
            public string actorID;
            public byte   progress;
        }


        public static void SendM2A_InteractionProgress(string loid, InteractionProgressParams p)
        {
            sendEvent(loid, QHEventType.M2A_InteractionProgress, p);
        }


        public static void SendM2A_AvailableForInteraction(string loid, bool available)
        {
            sendEvent(loid, QHEventType.M2A_AvailableForInteraction, available);
        }


        public static void SendM2A_InteractionStopped(string loid, string actorID)
        {
            sendEvent(loid, QHEventType.M2A_InteractionStopped, actorID);
        }


        public static void SendM2A_Interacted(string loid, string actorID)
        {
            sendEvent(loid, QHEventType.M2A_Interacted, actorID);
        }


        public static void SendM2A_Activate(string loid, bool active)
        {
            sendEvent(loid, QHEventType.M2A_Activate, active);
        }


        #endregion


        #region PICK ITEM

        public static void SendA2M_PickItem(string actorLoid, string dropLoid)
        {
            sendEvent(actorLoid, QHEventType.A2M_PickItem, dropLoid);
        }


        public static void SendM2P_PickItemFailed(string actorLoid, string dropLoid)
        {
            sendEvent(actorLoid, QHEventType.M2P_PickItemFailed, dropLoid);
        }


        public static void SendM2A_ItemPicked(string actorLoid, string loid)
        {
            sendEvent(actorLoid, QHEventType.M2A_ItemPicked, loid);
        }


        public class ItemPickedParams
        {
            public string   itemID;
            public GameItem gameItem;
            public int      amount;
            public bool     showPickedItem;


            /// <summary>
            /// Uses the same split as PutToBackpackParams.Create: the whole item or only its id,
            /// via SetGameItemParameter. amount and showPickedItem are copied unchanged.
            /// </summary>
            public static ItemPickedParams Create(GameItem gi, int amount, bool showPickedItem)
            {
                var instance = new ItemPickedParams()
                {
                    amount = amount,
                    showPickedItem = showPickedItem
                };


                // When gi is null or fails its ! check, both gameItem and itemID stay null, and
                // only amount and showPickedItem carry data.
                SetGameItemParameter(gi, out instance.gameItem, out instance.itemID);


                return instance;
            }
        }


        public static void SendM2P_ItemPicked(string actorLoid, ItemPickedParams p)
        {
            sendEvent(actorLoid, QHEventType.M2P_ItemPicked, p);
        }


        public static void SendS2S_ItemPicked(string actorLoid, string loid)
        {
            sendEvent(actorLoid, QHEventType.S2S_ItemPicked, loid);
        }


        #endregion


        #region EQUIP

        public static void SendS2S_EquipItem(string actorLoid, string entityID)
        {
            sendEvent(actorLoid, QHEventType.S2S_EquipItem, entityID);
        }


        /// <summary>
        /// The wire order is equipped, then slot.
        /// </summary>
        public class EquipFromBackpack
        {
            public int    slot;
            public string equipped;
        }


        public static void SendS2S_EquipFromBackpack(string actorLoid, EquipFromBackpack p)
        {
            sendEvent(actorLoid, QHEventType.S2S_EquipFromBackpack, p);
        }


        public static void SendS2S_ItemEquipped(string actorLoid, string entityID)
        {
            sendEvent(actorLoid, QHEventType.S2S_ItemEquipped, entityID);
        }


        public static void SendA2O_ItemEquipped(string actorLoid, string itemID)
        {
            sendEvent(actorLoid, QHEventType.A2O_ItemEquipped, itemID);
        }


        public static void SendS2S_UnequipItem(string actorLoid, string entityID)
        {
            sendEvent(actorLoid, QHEventType.S2S_UnequipItem, entityID);
        }


        #endregion


        #region USE ITEM

        /// <summary>
        /// Sorted by name, the fields go out as backpack, quickPanel, slot.
        /// </summary>
        public class UseItemParams
        {
            public int                   slot;
            public Hero.BackpackType backpack;
            public bool quickPanel;
        }


        public static void SendS2S_UseItem(string heroID, UseItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_UseItem, p);
        }


        public static void SendS2S_ItemUsed(string heroID, string entityID)
        {
            sendEvent(heroID, QHEventType.S2S_ItemUsed, entityID);
        }


        #endregion

        #region MONEY & SELL/BUY ITEMS

        /// <summary>
        /// The wire order is amount, then entityID.
        /// </summary>
        public class SendBuyItemParams
        {
            public string entityID;
            public int amount;
        }


        public static void SendS2S_BuyItem(string heroID, SendBuyItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_BuyItem, p);
        }


        /// <summary>
        /// Create routes the id output of SetGameItemParameter into entityID, so for items without
        /// needSave the receiver finds the item id in entityID.
        /// </summary>
        public class ItemBoughtParams
        {
            public string   entityID;
            public GameItem gameItem;
            public int      amount;


            public static ItemBoughtParams Create(GameItem gi, int amount)
            {
                var instance = new ItemBoughtParams()
                {
                    amount = amount
                };


                // The out arguments bind to gameItem and entityID, so exactly one of them is set
                // when gi is present.
                SetGameItemParameter(gi, out instance.gameItem, out instance.entityID);


                return instance;
            }
        }


        public static void SendS2S_ItemBought(string heroID, ItemBoughtParams p)
        {
            sendEvent(heroID, QHEventType.S2S_ItemBought, p);
        }


        /// <summary>
        /// The wire order is amount, entityID, shopName.
        /// </summary>
        public class SendSellItemParams
        {
            public string entityID;
            public string shopName;
            public int amount;
        }


        public static void SendS2S_SellItem(string heroID, SendSellItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_SellItem, p);
        }


        public class SendItemSoldParams
        {
            public string entityID;
            public int amount;
        }


        public static void SendS2S_ItemSold(string heroID, SendItemSoldParams p)
        {
            sendEvent(heroID, QHEventType.S2S_ItemSold, p);
        }
        #endregion


        #region UPGRADE ITEM

        /// <summary>
        /// The wire order is entityID, then parameterID.
        /// </summary>
        public class SendUpgradeItemParams
        {
            public string entityID;
            public string parameterID;
        }


        public static void SendS2S_UpgradeItem(string heroID, SendUpgradeItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_UpgradeItem, p);
        }


        /// <summary>
        /// Reuses the request's params class for the result event, so the request and the result
        /// share one token.
        /// </summary>
        public static void SendA2A_ItemUpgraded(string heroID, SendUpgradeItemParams p)
        {
            sendEvent(heroID, QHEventType.A2A_ItemUpgraded, p);
        }


        #endregion


        #region QUICK PANEL

        /// <summary>
        /// The field name is used as spelled. It is part of the sort key, so the wire order is
        /// enityID, then slot.
        /// </summary>
        public class SetQuickPanelItemParams
        {
            public int slot;
            public string enityID;
        }


        public static void SendS2S_SetQuickPanelItem(string heroID, SetQuickPanelItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_SetQuickPanelItem, p);
        }


        public static void SendS2S_QuickPanelItemSet(string heroID, SetQuickPanelItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_QuickPanelItemSet, p);
        }


        /// <summary>
        /// The wire order is skillType (enum as int), then slot.
        /// </summary>
        public class SetQuickPanelSkillParams
        {
            public int           slot;
            public Hero.SkillType skillType;
        }


        public static void SendS2S_SetQuickPanelSkill(string heroID, SetQuickPanelSkillParams p)
       {
           sendEvent(heroID, QHEventType.S2S_SetQuickPanelSkill, p);
        }


        public static void SendS2S_QuickPanelSkillSet(string heroID, SetQuickPanelSkillParams p)
        {
            sendEvent(heroID, QHEventType.S2S_QuickPanelSkillSet, p);
        }

        #endregion


        #region DEATH


        /// <summary>
        /// The death cause travels as a boxed enum payload, which gets token -1.
        /// </summary>
        public static void SendA2A_Die(string loid, DamageType deathCause)
        {
            sendEvent(loid, QHEventType.A2A_Die, deathCause);
        }


        public static void SendS2S_Dead(string loid, DamageType deathCause)
        {
            sendEvent(loid, QHEventType.S2S_Dead, deathCause);
        }


        /// <summary>
        /// Callers that omit the cause send DamageType.Unknown.
        /// </summary>
        public static void SendS2S_DeathShown(string loid, DamageType deathCause = DamageType.Unknown)
        {
            sendEvent(loid, QHEventType.S2S_DeathShown, deathCause);
        }


        /// <summary>
        /// Health travels as a boxed float.
        /// </summary>
        public static void SendM2A_Resurrected(string loid, float health)
        {
            sendEvent(loid, QHEventType.M2A_Resurrected, health);
        }


        #endregion


        #region DROP


        /// <summary>
        /// The wire order is dropID, then position.
        /// </summary>
        public class DropParams
        {
            public string   dropID;
            public Position position;
        }


        public static void SendM2M_Drop(string loid, DropParams p)
        {
            sendEvent(loid, QHEventType.M2M_Drop, p);
        }


        /// <summary>
        /// The wire order is amount, slot, type.
        /// </summary>
        public class DromFromBackpackParams
        {
            public Hero.BackpackType type;
            public int               slot;
            public int               amount;
        }


        public static void SendS2S_DropFromBackpack(string heroID, DromFromBackpackParams p)
        {
            sendEvent(heroID, QHEventType.S2S_DropFromBackpack, p);
        }


        /// <summary>
        /// The entity id is sent as a plain string payload.
        /// </summary>
        public static void SendS2S_DropEquipped(string heroID, string entityID)
        {
            sendEvent(heroID, QHEventType.S2S_DropEquipped, entityID);
        }


        /// <summary>
        /// Sorted by name, the wire order is downPos, dropDir, dropSequenceIndex, dropType,
        /// playSound, position, sendOther.
        /// </summary>
        public class DropItemParams
        {
            /// <summary>
            /// The explicit values 0, 1 and 2 are what the dropType field carries on the wire under
            /// the enum-as-int encoding.
            /// </summary>
            public enum DropType : int
            {
                HeroDrop = 0,
                Chest = 1,
                Other = 2,
            }


            public Position position;
            public Position dropDir;
            public Position downPos;
            /// <summary>
            /// A byte field, so the sequence index is limited to 0 to 255.
            /// </summary>
            public byte     dropSequenceIndex;
            public bool     playSound;
            public DropType dropType;
            public bool sendOther;
        }


        public static void SendS2S_ItemDropped(string loid, DropItemParams p)
        {
            sendEvent(loid, QHEventType.S2S_ItemDropped, p);
        }


        /// <summary>
        /// Carries either gameItem or itemID for the dropped item, along with amount, positions, a
        /// sequence index and a flags byte.
        /// </summary>
        public class ItemDroppedParams
        {
            /// <summary>
            /// This enum is nested inside ItemDroppedParams, so it gets no token of its own. It
            /// only names the bits used in the flags field.
            /// </summary>
            [Flags]
            public enum Flags : byte
            {
                PlaySound = 1,
                Chest = 2
            }

        
            public string   itemID;
            public GameItem gameItem;
            public int      amount;
            public Position position;
            public Position downPos;
            public byte     dropSequenceIndex;
            /// <summary>
            /// Holds a combination of Flags bits as a plain byte. For example, PlaySound | Chest
            /// gives 3, and playing sound without a chest gives 1. As a byte field it uses the
            /// one-byte encoding, whereas a field typed as the enum would be written as an int.
            /// </summary>
            public byte     flags;
        }


        public static void SendA2O_ItemDropped(string loid, ItemDroppedParams p)
        {
            sendEvent(loid, QHEventType.A2O_ItemDropped, p);
        }


        #endregion


        #region HAND


        /// <summary>
        /// Encoded as pos (Position), then rot (Rotation).
        /// </summary>
        public class PlaceFromHandParams
        {
            public Position pos;
            public Rotation rot;
        }


        public static void SendA2M_PlaceFromHand(string senderID, PlaceFromHandParams p)
        {
            sendEvent(senderID, QHEventType.A2M_PlaceFromHand, p);
        }


        /// <summary>
        /// The wire order is amount, itemID, playSound, sequenceIndex. sequenceIndex is a single
        /// byte from 0 to 255.
        /// </summary>
        public class ItemLoosedParams
        {
            public string itemID;
            public int    amount;
            public byte   sequenceIndex;
            public bool   playSound;
        }


        public static void SendA2A_ItemLoosed(string heroID, ItemLoosedParams p)
        {
            sendEvent(heroID, QHEventType.A2A_ItemLoosed, p);
        }


        public static void SendA2M_TakeToHand(string senderID, string itemLoid)
        {
            sendEvent(senderID, QHEventType.A2M_TakeToHand, itemLoid);
        }


        /// <summary>
        /// The wire order is entityID, then type.
        /// </summary>
        public class TakeToHandFromBackpackParams
        {
            public Hero.BackpackType type;
            public string            entityID;
        }


        public static void SendA2M_TakeToHandFromBackpack(string senderID, TakeToHandFromBackpackParams p)
        {
            sendEvent(senderID, QHEventType.A2M_TakeToHandFromBackpack, p);
        }


        public static void SendM2A_TakenToHand(string receiver, string itemLoid)
        {
            sendEvent(receiver, QHEventType.M2A_TakenToHand, itemLoid);
        }


        public static void SendM2P_InHand(string receiver, string inHand)
        {
            sendEvent(receiver, QHEventType.M2P_InHand, inHand);
        }


        /// <summary>
        /// Uses the same string payload shape as SendM2P_InHand, but with the Freed event type.
        /// </summary>
        public static void SendM2P_Freed(string receiver, string inHand)
        {
            sendEvent(receiver, QHEventType.M2P_Freed, inHand);
        }


        public static void SendA2M_DropFromHand(string senderID, string itemLOID)
        {
            sendEvent(senderID, QHEventType.A2M_DropFromHand, itemLOID);
        }


        public static void SendM2A_DroppedFromHand(string senderID, string itemLOID)
        {
            sendEvent(senderID, QHEventType.M2A_DroppedFromHand, itemLOID);
        }


        #endregion
        #endregion



      #region AREA:MASTER

        /// <summary>
        /// Inherits public eventName from CustomEventParams, so its fields go out as eventName,
        /// then loid.
        /// </summary>
        public class ObjectSpawnerDropEvent: CustomEventParams
        {
            public string loid;
        }


        #region SPAWNER


        /// <summary>
        /// Sorted by name, the wire order is heroLevel, position, rotation, spawnID.
        /// </summary>
        public class SpawnParams
        {
            public string   spawnID;
            public int      heroLevel;
            public Position position;
            public Rotation rotation;
        }


        public static void SendM2M_Spawn(string loid, SpawnParams p)
        {
            sendEvent(loid, QHEventType.M2M_Spawn, p);
        }


        /// <summary>
        /// The spawner is the id argument and the spawned object's id is the string payload.
        /// </summary>
        public static void SendM2M_Spawned(string spawner, string spawned)
        {
            sendEvent(spawner, QHEventType.M2M_Spawned, spawned);
        }


        #endregion


        #region HERO SKILL

        /// <summary>
        /// The wire order is skillType, then transform.
        /// </summary>
        public class HeroSkillUsedParams
        {
            public Hero.SkillType skillType;
            public Transformation         transform;
        }


        public static void SendA2A_HeroSkillUsed(string heroID, HeroSkillUsedParams p)
        {
            sendEvent(heroID, QHEventType.A2A_HeroSkillUsed, p);
        }


        /// <summary>
        /// Unlike the A2A variant, this sends only the boxed skill type, which gets token -1.
        /// </summary>
        public static void SendS2S_HeroSkillUsed(string heroID, Hero.SkillType skillType)
        {
            sendEvent(heroID, QHEventType.S2S_HeroSkillUsed, skillType);
        }


        public static void SendS2S_UpgradeHeroSkill(string heroID, Hero.SkillType skillType)
        {
            sendEvent(heroID, QHEventType.S2S_UpgradeHeroSkill, skillType);
        }

        public static void SendS2S_HeroSkillUpgraded(string heroID, Hero.SkillType skillType)
        {
            sendEvent(heroID, QHEventType.S2S_HeroSkillUpgraded, skillType);
        }

        #endregion

        #region HERO POINT

        /// <summary>
        /// The point type travels as a boxed enum payload.
        /// </summary>
        public static void SendS2S_UseHeroPoint(string heroID, Hero.PointType pointType)
        {
            sendEvent(heroID, QHEventType.S2S_UseHeroPoint, pointType);
        }


        public static void SendS2S_HeroPointUsed(string heroID, Hero.PointType pointType)
        {
            sendEvent(heroID, QHEventType.S2S_HeroPointUsed, pointType);
        }


        #endregion


        #region HEALTH

        /// <summary>
        /// The wire order is healer, then value.
        /// </summary>
        public class HealParam
        {
            public float value;
            public string healer;
        }


        public static void SendA2A_Heal(string receiver, HealParam p)
        {
            sendEvent(receiver, QHEventType.A2A_Heal, p);
        }


        public static void SendS2S_Healed(string loid, HealParam p)
        {
            sendEvent(loid, QHEventType.S2S_Healed, p);
        }

        #endregion

        #region Social


        /// <summary>
        /// All five fields are always written, whichever are filled in. Sorted by name, the order
        /// is emoji, gesture, itemID, kicked, kicker.
        /// </summary>
        public class SocialParam
        {
            public string itemID;
            public string gesture;
            public string emoji;
            public int    kicked;
            public string kicker;
        }


        public static void SendA2A_Social(string receiver, SocialParam p)
        {
            sendEvent(receiver, QHEventType.A2A_Social, p);
        }

        #endregion


        /// <summary>
        /// The wire order is itemID, then loid.
        /// </summary>
        public class OnTriggerParam
        {
            public string loid;
            public string itemID;
        }


        /// <summary>
        /// The trigger's id is the id argument, and the entering object comes in the params.
        /// </summary>
        public static void SendM2A_OnTriggerEnter(string triggerLOID, OnTriggerParam p)
        {
            sendEvent(triggerLOID, QHEventType.M2A_OnTriggerEnter, p);
        }


        public static void SendM2A_OnTriggerExit(string triggerLOID, OnTriggerParam p)
        {
            sendEvent(triggerLOID, QHEventType.M2A_OnTriggerExit, p);
        }
        #endregion



      #region AREA:SHARED

        #region HERO COMMAND


        /// <summary>
        /// The dig position is the payload itself, with no params wrapper.
        /// </summary>
        public static void SendA2A_Dig(string loid, Position position)
        {
            sendEvent(loid, QHEventType.A2A_Dig, position);
        }


        /// <summary>
        /// The wire order is enterID, locationComplete, locationID.
        /// </summary>
        public class ExitLocationParam
        {
            public string locationID;
            public string enterID;
            public bool   locationComplete;
        }


        public static void SendS2S_ExitLocation(string heroID, ExitLocationParam p)
        {
            sendEvent(heroID, QHEventType.S2S_ExitLocation, p);
        }


        #endregion



      #region DIALOGS


        public class StartDialogParams
        {
            public string heroID;
            public string npcID;
            public string npcIcon;
            public string senderID;
        }


        /// <summary>
        /// The id argument is null, and heroID and senderID travel inside the params instead.
        /// </summary>
        public static void SendM2M_StartDialog(StartDialogParams p)
        {
            sendEvent(null, QHEventType.M2M_StartDialog, p);
        }


        public static void SendM2A_DialogStart(StartDialogParams p)
        {
            sendEvent(null, QHEventType.M2A_DialogStart, p);
        }


        /// <summary>
        /// The arguments are passed in the opposite order from the parameter list: npc is the id
        /// argument and nodeID is the payload.
        /// </summary>
        public static void SendM2A_DialogEnd(string nodeID, string npc)
        {
            sendEvent(npc, QHEventType.M2A_DialogEnd, nodeID);
        }


        public class DialogAvailableParams
        {
            public string nodeID;
            public bool   available;
        }


        public static void SendM2A_DialogAvailable(string npc, DialogAvailableParams p)
        {
            sendEvent(npc, QHEventType.M2A_DialogAvailable, p);
        }


        /// <summary>
        /// The need flag is sent as a boxed bool.
        /// </summary>
        public static void SendM2A_DialogNeedTalk(string npc, bool need)
        {
            sendEvent(npc, QHEventType.M2A_DialogNeedTalk, need);
        }


        public static void SendM2A_DialogSetSpeech(string npcID, DialogSpeechParams p)
        {
            sendEvent(npcID, QHEventType.M2A_DialogSetSpeech, p);
        }


        /// <summary>
        /// Sorted by name, the wire order is actorID, branch, experienceID, senderID, text. The
        /// constant HERO_ID and the actorHero property are not sent.
        /// </summary>
        public class DialogSpeechParams
        {
            public string  actorID;
            public string  text;
            public bool    branch;
            public string  senderID;
            public string experienceID;


            /// <summary>
            /// Keeps a public parameterless constructor alongside the four-argument one, which
            /// DeserializeParameter relies on through Activator.CreateInstance.
            /// </summary>
            public DialogSpeechParams()
            {
            }


            /// <summary>
            /// experienceID is not set here and stays null unless assigned afterwards.
            /// </summary>
            public DialogSpeechParams(string actorID, string text, string senderID, bool branch = false)
            {
                this.actorID  = actorID;
                this.text     = text;
                this.branch   = branch;
                this.senderID = senderID;
            }


            public const string HERO_ID = "hero";
            /// <summary>
            /// Computed from actorID on each read. It is true only when actorID equals HERO_ID
            /// exactly, comparing case-sensitively.
            /// </summary>
            public bool actorHero { get { return actorID == HERO_ID; } }
        }


        public static void SendA2M_NextDialog(string nodeID, string heroID)
        {
            sendEvent(nodeID, QHEventType.A2M_NextDialog, heroID);
        }


        public static void SendM2A_DialogNext(string nodeID)
        {
            sendEvent(nodeID, QHEventType.M2A_DialogNext, null);
        }


        /// <summary>
        /// This class and the two below have identical fields, but registration is per class, so
        /// each gets its own token.
        /// </summary>
        public class DialogSetGiveItemParams
        {
            public string itemID;
            public int    amount;
        }


        public static void SendM2A_DialogSetGiveItem(string npcID, DialogSetGiveItemParams p)
        {
            sendEvent(npcID, QHEventType.M2A_DialogSetGiveItem, p);
        }


        public class DialogGiveItemParams
        {
            public string itemID;
            public int    amount;
        }


        public static void SendM2M_DialogGiveItem(string nodeID, DialogGiveItemParams p)
        {
            sendEvent(nodeID, QHEventType.M2M_DialogGiveItem, p);
        }


        public class DialogTakeItemParams
        {
            public string itemID;
            public int    amount;
        }


        public static void SendM2M_DialogTakeItem(string nodeID, DialogTakeItemParams p)
        {
            sendEvent(nodeID, QHEventType.M2M_DialogTakeItem, p);
        }


        #endregion



      #region QUESTS


        public static void SendM2A_AddQuestItem(string sender, string questItemID)
        {
            sendEvent(sender, QHEventType.M2A_AddQuestItem, questItemID);
        }


        public static void SendM2A_GiveQuestItem(string sender, string questItemID)
        {
            sendEvent(sender, QHEventType.M2A_GiveQuestItem, questItemID);
        }


        public static void SendM2A_TakeQuestItem(string sender, string questItemID)
        {
            sendEvent(sender, QHEventType.M2A_TakeQuestItem, questItemID);
        }


        public static void SendM2M_QuestAddExperience(string sender, string experienceID)
        {
            sendEvent(sender, QHEventType.M2M_QuestAddExperience, experienceID);
        }


        /// <summary>
        /// The experience amount is sent as a boxed int.
        /// </summary>
        public static void SendM2A_AddExperience(string receiver, int experience)
        {
            sendEvent(receiver, QHEventType.M2A_AddExperience, experience);
        }


        public static void SendS2S_ExperienceAdded(string receiver, int experience)
        {
            sendEvent(receiver, QHEventType.S2S_ExperienceAdded, experience);
        }


        public static void SendM2A_OpenLocation(string sender, string locationID)
        {
            sendEvent(sender, QHEventType.M2A_OpenLocation, locationID);
        }


        /// <summary>
        /// Both the id argument and the payload are null, so only the event type carries
        /// information.
        /// </summary>
        public static void SendM2A_OnLocationEnter()
        {
            sendEvent(null, QHEventType.M2A_OnLocationEnter, null);
        }


        public static void SendM2A_LocationCompleted(string locationID)
        {
            sendEvent(null, QHEventType.M2A_LocationCompleted, locationID);
        }


        public static void SendM2A_OnLocationExit(string toLocationID)
        {
            sendEvent(null, QHEventType.M2A_OnLocationExit, toLocationID);
        }


        /// <summary>
        /// The sender is the id argument and the scene name is the string payload.
        /// </summary>
        public static void SendM2M_LoadScene(string sender, string sceneName)
        {
            sendEvent(sender, QHEventType.M2M_LoadScene, sceneName);
        }


        public static void SendM2A_OnSecretFound()
        {
            sendEvent(null, QHEventType.M2A_OnSecretFound, null);
        }


        public static void SendM2A_PlayMusic(string sender, string music)
        {
            sendEvent(sender, QHEventType.M2A_PlayMusic, music);
        }


        public static void SendM2A_PlayCutscene(string sender, string scene)
        {
            sendEvent(sender, QHEventType.M2A_PlayCutscene, scene);
        }


        /// <summary>
        /// The id argument is null and the achievement id is the payload.
        /// </summary>
        public static void SendM2A_CompleteAchievement(string achievementID)
        {
            sendEvent(null, QHEventType.M2A_CompleteAchievement, achievementID);
        }

        #endregion



      #region CUSTOM EVENT


        /// <summary>
        /// Base class for several payloads. Each subclass serializes the inherited eventName
        /// together with its own fields under its own token. A subclass instance held in a
        /// base-typed variable is still looked up by its runtime type.
        /// </summary>
        public class CustomEventParams
        {
            public string eventName;
        }


        public static void SendM2A_CustomEvent(string receiver, CustomEventParams param)
        {
            sendEvent(receiver, QHEventType.M2A_CustomEvent, param);
        }


        public static void SendM2O_CustomEvent(string receiver, CustomEventParams param)
        {
            sendEvent(receiver, QHEventType.M2O_CustomEvent, param);
        }


        public static void SendA2A_CustomEvent(string receiver, CustomEventParams param)
        {
            sendEvent(receiver, QHEventType.A2A_CustomEvent, param);
        }


        public static void SendS2S_CustomEvent(string receiver, CustomEventParams param)
        {
            sendEvent(receiver, QHEventType.S2S_CustomEvent, param);
        }


        /// <summary>
        /// The wire order is eventName, name, play.
        /// </summary>
        public class ParticlesPlayParams : CustomEventParams
        {
            public string name;
            public bool play;
        }


        /// <summary>
        /// The wire order is eventName, then owner.
        /// </summary>
        public class PetOwnerParams : CustomEventParams
        {
            public string owner;
        }


        /// <summary>
        /// The wire order is value, then variable.
        /// </summary>
        public class SetQuestVariableParams
        {
            public string variable;
            public string value;
        }


        /// <summary>
        /// The id argument is null, and the variable name and value travel together in the params.
        /// </summary>
        public static void SendM2M_SetQuestVariable(SetQuestVariableParams p)
        {
            sendEvent(null, QHEventType.M2M_SetQuestVariable, p);
        }


        public static void SendM2M_QuestEvent(string eventName)
        {
            sendEvent(null, QHEventType.M2M_QuestEvent, eventName);
        }


        #endregion


        #region Sounds


        /// <summary>
        /// Packs looped into the sign of the sound type's int value. For example, a type with value
        /// 4 is sent as 4, or as -4 when looped, so the receiver reads the type from the magnitude
        /// and looping from the sign. For a value of 0 the result is 0 either way.
        /// </summary>
        public static void SendM2O_EnemyPlaySound(string enemyID, EnemySounds.SoundType soundType, bool looped = false)
        {
            var st = (int)soundType;
            if (looped)
            {
                st = -st;
            }

            sendEvent(enemyID, QHEventType.M2O_EnemyPlaySound, st);
        }


        #endregion

        #region Ui

        /// <summary>
        /// Passes the PUNServer.Event value through unchanged as the payload, with a null id
        /// argument.
        /// </summary>
        public static void SendLocalServerEvent(PUNServer.Event e)
        {
            sendEvent(null, QHEventType.LocalServerEvent, e);
        }


        #endregion
        #endregion
    }
}
