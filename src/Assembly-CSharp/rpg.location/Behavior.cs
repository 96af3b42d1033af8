/*
 * Base class for behaviors attached to a LocationObject. Init stores the owner and reads the
 * "drop" and "hidden" params before the subclass hook OnInit runs. Deinit runs OnDeinit before it
 * clears the owner. The drop, hidden and omr fields are data contract members, and needSave
 * reports whether any of them, or a subclass's changed flag, makes the behavior worth saving. The
 * as-properties give typed views of the same object and return null when the runtime type does not
 * match.
 */
using UnityEngine;
using pellavel;

using System.Runtime.Serialization;

using rpg.game;


namespace rpg.location
{
[DataContract]
 public abstract class Behavior
{
    public LocationObject me { get; private set; }

    public virtual BehaviorType type { get { return BehaviorType.None; } }

    public virtual bool needSave
    {
        // Example: with changed false and drop empty, a hidden behavior still needs saving.
        get { return changed || !string.IsNullOrEmpty(drop) || hidden || omitRegeneration; }
    }

    public virtual bool changed
    {
        get { return false; }
    }

    [DataMember]
    private string d;
    [DataMember]
    private bool h;
    [DataMember]
    private bool omr;


    public bool omitRegeneration { get { return omr; } set { omr = value; } }


    public string drop { get { return d; } set { d = value; } }


    public bool hidden { get { return h; } set { h = value; } }


    public Interactable_Exit asExit { get { return this as Interactable_Exit; } }
    public Enemy asEnemy { get { return this as Enemy; } }
    public Pet asPet { get { return this as Pet; } }
    public HP asHP { get { return this as HP; } }
    public Drop asDrop { get { return this as Drop; } }
    public Spawn asSpawn { get { return this as Spawn; } }
    /// <summary>
    /// Both properties return the same cast: this one types it as the interface, and
    /// asInteractable2 types it as the class.
    /// </summary>
    public IInteractable asInteractable { get { return this as Interactable; } }
    public Interactable asInteractable2 { get { return this as Interactable; } }
    public Interactable_Transportable asTransportable { get { return this as Interactable_Transportable; } }
    public Interactable_Movable asMovable { get { return this as Interactable_Movable; } }
    public Interactable_Bomb asBomb { get { return this as Interactable_Bomb; } }
    public Interactable_Door asDoor { get { return this as Interactable_Door; } }
    public Interactable_Trigger asTrigger { get { return this as Interactable_Trigger; } }
    public Interactable_StateMachine asSM { get { return this as Interactable_StateMachine; } }
    public Interactable_Tomb asTomb { get { return this as Interactable_Tomb; } }
    public Interactable_Explosion asExplosion { get { return this as Interactable_Explosion; } }

    public void Init(LocationObject me, LocationObjectParams param)
    {
        this.me = me;

        if (param != null)
        {
            // The params are read before OnInit, so subclasses already see drop and hidden set;
            // omr is not read from params here.
            param.Get("drop", out d);
            param.Get("hidden", out h);
        }

        OnInit(param);
    }

    public void Deinit()
    {
        OnDeinit();
        me = null;
    }

    /// <summary>
    /// Lets callers write if (behavior) as a null test; it compares the reference only.
    /// </summary>
    public static implicit operator bool(Behavior r)
    {
        return r != null;
    }

    protected virtual void OnInit(LocationObjectParams p) { }
    protected virtual void OnDeinit() { }
}
}
