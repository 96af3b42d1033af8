/*
 * Shows a dropped item lying in the location: its icon on _IconRenderer and, for stacks above one,
 * a world-space amount label kept on _UIPoint. Init, run once through the base class after
 * initialization, fills it from the location object's drop data and listens for both item-picked
 * event types; the event naming this object's loid plays the pick effect and removes the
 * component. OnDestroy drops both subscriptions before the base cleanup.
 */
using rpg.gameitem;
using rpg.location;
using Drop = rpg.location.Drop;
using pellavel;
using pellavel.unity;
using rpg.game;
using UnityEngine;

namespace rpg.gameobject
{
[RequireComponent(typeof(SceneUID))]
public class DropObject : GameItemObject
{
    [SerializeField]
    private string _DropItemID;
    public string dropItemID { get { return _DropItemID; } }
    [SerializeField]
    private bool _ShowPickedItem; // show item to player when picked
    public bool showPickedItem { get { return _ShowPickedItem; } }
    [SerializeField]
    private Renderer _IconRenderer;
    [SerializeField]
    private AutoEffectRPG _PickEffect;
    [SerializeField]
    private SphereCollider _PickTrigger;
    public SphereCollider pickTrigger { get { return _PickTrigger; } }
    [SerializeField]
    private UnityEngine.UI.Text _AmountText;
    [SerializeField]
    private Transform _UIPoint;

    public bool pickable { get; private set; }

    public void SetPickable(bool pickable)
    {
        this.pickable = pickable;
        _PickTrigger.enabled = pickable;
    }

    public void SetDrop(GameItem gi, int amount)
    {
        if (!gi)
            return;
        _IconRenderer.material.mainTexture = gi.LoadIconTexture();

        if (!_AmountText || !_UIPoint)
            return;
        _AmountText.gameObject.SetActive(amount > 1);
        _AmountText.text = amount.ToString();
        // The label UI is created once and only for amounts above 1; later calls just update its
        // text and visibility.
        if (ui || amount <= 1)
            return;
        SetUI(_AmountText.rectTransform);
        ShowUI(true);
        ui.position = _UIPoint.position;
        ui.rotation = _UIPoint.rotation;
        ui.localScale = Vector3.one;
        // Overrides the rotation copied just above; Update copies _UIPoint's rotation again each
        // frame.
        ui.forward = Vector3.forward;
        InitWorldUI(ui);
    }

    protected override void Init()
    {
        base.Init();
        pickable = true;
        Drop loDrop = behavior.asDrop;
        if (loDrop)
        {
            SetDrop(loDrop.dropItem, loDrop.dropAmount);
        }

        GameEvents.SubscribeForEvent<DropObject>(QHEventType.M2A_ItemPicked, this, delegate(DropObject me, IEvent e)
        {
            me.OnItemPicked(e);
        });
        GameEvents.SubscribeForEvent<DropObject>(QHEventType.S2S_ItemPicked, this, delegate(DropObject me, IEvent e)
        {
            me.OnItemPicked(e);
        });
    }

    void OnItemPicked(IEvent e)
    {
        // Every drop receives each picked event, so each one checks the loid carried in the event.
        if (e.asString != loid)
            return;
        AutoEffectRPG.Create(_PickEffect, transform);
        ObjectHelper.DestroyImmediate(this);
    }

    void Update()
    {
        if (!ui)
            return;
        // Re-pins the label to _UIPoint every frame so it follows the drop.
        ui.position = _UIPoint.position;
        ui.rotation = _UIPoint.rotation;
        ui.localScale = Vector3.one;
    }

    protected override void OnDestroy()
    {
        GameEvents.UnsubscribeEvent(QHEventType.M2A_ItemPicked, this);
        GameEvents.UnsubscribeEvent(QHEventType.S2S_ItemPicked, this);
        base.OnDestroy();
    }
}

} // namespace rpg.gameobject
