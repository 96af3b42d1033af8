/*
 * Shows one game item inside an inventory, equipment or shop slot, and lets the player drag it
 * between slots. Init stores the item, its hero, amount and drag parent. UpdateItem then redraws
 * the icon, stack count and stat badges. SetSlot moves the view into a slot and redraws it,
 * because the badges depend on the slot type. Dragging moves the view under dragParent and turns
 * off raycast blocking, and ending the drag returns it to the current slot. Awake caches the
 * RectTransform that SetSlot and the drag methods use.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using rpg.gameitem;

namespace rpg.ui
{
  public class UIItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
  {
    [SerializeField] private Image _Icon;
    [SerializeField] private float _ZeroAmountAlpha;
    [SerializeField] private Text _Amount;
    [SerializeField] private Text _Damage, _Armor, _Block, _Upgrade;
    [SerializeField] private GameObject _DamageObject, _ArmorObject, _BlockObject, _UpgradeObject;
    [SerializeField] private Color _AmountColor;  
    [SerializeField] private Color _BetterColor, _WorseColor, _ParameterColor;  
    [SerializeField] private CanvasGroup _CanvasGroup;  
    private RectTransform m_rectTransform;

    private GameItem m_gameItem;
    private int m_amount;
    private RectTransform m_dragParent;
    private UISlot m_dragFromSlot;
    private UISlot m_currentSlot;
    public GameItem gameItem { get { return m_gameItem; } }
    public int amount { get { return m_amount; } }
    public UISlot slot { get { return m_currentSlot; } }
    public RectTransform dragParent { get { return m_dragParent; } }
    public Sprite icon { get { return _Icon.sprite; } }
    public Hero hero { get; private set; }
    /// <summary>
    /// Only an item that sits in a slot can be dragged. Hat, inventory, chest and shield slots
    /// always allow it. A weapon slot allows it unless the item is the first hero's default weapon.
    /// Any other slot type, such as shop, refuses.
    /// </summary>
    public bool draggable { get {
        if (!m_currentSlot) return false;
        switch (m_currentSlot.slotType)
        {
          case UISlot.SlotType.Hat:
          case UISlot.SlotType.Inventory:
          case UISlot.SlotType.Chest:
          case UISlot.SlotType.Shield:
            return true;
          case UISlot.SlotType.Weapon:
            return m_gameItem && App.game.firstHero.defaultWeapon != m_gameItem;
          default:
            return false;
        }
      }
    }

    /// <summary>
    /// The slot is not copied; this view keeps its own m_currentSlot.
    /// </summary>
    public void Init(UIItem item) { Init(item.m_dragParent, item.hero, item.m_gameItem, item.m_amount); }
    public void Init(RectTransform dragParent, Hero hero, GameItem gi, int amount)
    {
      m_dragParent = dragParent;
      this.hero = hero;
      m_gameItem = gi;
      m_amount = amount;
      // A null item clears the icon, and UpdateItem then leaves every badge hidden.
      _Icon.sprite = gi ? gi.LoadIcon() : null;
      // SetDragMode turns raycast blocking off during a drag; turning it back on here lets a
      // reused view take pointer events again.
      _CanvasGroup.blocksRaycasts = true;

      UpdateItem();
    }

    public void SetAmount(int amount)
    {
      m_amount = amount;
      UpdateItem();
    }

    public void SetSlot(UISlot slot)
    {
      // A null slot only clears the reference: the view keeps its parent and position, draggable
      // becomes false, and upgradable badges are no longer drawn.
      if (!slot)
      {
        m_currentSlot = null;
        UpdateItem();
        return;
      }

      m_currentSlot = slot;
      m_rectTransform.SetParent(slot.transform, false);
      m_rectTransform.localPosition = new Vector3(0, 0, 0);

      var size = ((RectTransform)slot.transform).sizeDelta;
      // A slot with zero width or height falls back to 190x190, so the item never collapses to
      // nothing.
      if (size.x == 0 || size.y == 0) size = new Vector2(190, 190);
      m_rectTransform.sizeDelta = size;
      
      UpdateItem();
    }

    private void Awake()
    {
      m_rectTransform = transform.GetComponent<RectTransform>();
    }
  
    /// <summary>
    /// Every label is hidden first and only the ones that apply are turned back on, so repeated
    /// calls leave no stale badges.
    /// </summary>
    public void UpdateItem()
    {
      _Amount.enabled = false;
      _DamageObject.SetActive(false);
      _ArmorObject.SetActive(false);
      _BlockObject.SetActive(false);
      _UpgradeObject.SetActive(false);

      if (!m_gameItem)
        return;

      //
      // Not upgradable
      //

      var upgradableItem = m_gameItem as UpgradableGameItem;
      // Non-upgradable items show a count only when the stack holds more than one. An amount of 0
      // dims the icon to _ZeroAmountAlpha. For example, amount 3 shows "3" at full alpha.
      if (!upgradableItem)
      {
        _Amount.text = amount.ToString();
        _Amount.color = _AmountColor;
        _Amount.enabled = amount > 1;
        
        Color c = _Icon.color;
        c.a = amount == 0 ? _ZeroAmountAlpha : 1f;
        _Icon.color = c;

        return;
      }

      //
      // Upgradable item
      //

      if (!m_currentSlot) return;

      // value is this item's stat. currentValue is the same stat of the hero's equipped item, or 0
      // for an empty hat or shield slot; it feeds the comparison delta below.
      int value = 0, currentValue = 0;

      Text parameter = null;
      GameObject parameterObject = null;
      switch (m_gameItem.type)
      {
        case GameItem.Type.Weapon:
          value = (m_gameItem as Weapon).damage; 
          currentValue = hero.weapon.damage; 
          parameter = _Damage;
          parameterObject = _DamageObject;
          break;
        case GameItem.Type.Hat:
          value = (m_gameItem as Hat).armor;
          currentValue = hero.hat ? hero.hat.armor : 0;
          parameter = _Armor; 
          parameterObject = _ArmorObject;
          break;
        case GameItem.Type.Shield:
          value = (m_gameItem as Shield).block; 
          currentValue = hero.shield ? hero.shield.block : 0;
          parameter = _Block; 
          parameterObject = _BlockObject;
          break;
        case GameItem.Type.Hero:
          // For hero-type items the number shown is the one-based upgrade index, looked up by the
          // item's own ID.
          value = upgradableItem.GetUpgradeIndex(m_gameItem.itemID) + 1;
          parameter = _Upgrade;
          parameterObject = _UpgradeObject;
          break;
        case GameItem.Type.Item: return;
        default: return;
      }

      // An item past its first upgrade level also gets a one-based upgrade badge; for example,
      // index 2 shows "3".
      if (upgradableItem.upgradeIndex > 0)
      {
        _Upgrade.text = (upgradableItem.upgradeIndex + 1).ToString();
        _UpgradeObject.SetActive(true);
      }

      // Equipped slots and the shop show the raw stat, while inventory and chest show the
      // difference from what is equipped.
      switch (m_currentSlot.slotType)
      {
        case UISlot.SlotType.Hat:
        case UISlot.SlotType.Weapon:
        case UISlot.SlotType.Shield:
          parameter.text = value.ToString();
          parameter.color = _ParameterColor;

          parameterObject.SetActive(true);
          break;
        
        case UISlot.SlotType.Inventory:
        case UISlot.SlotType.Chest:
          // Example: a hat with armor 5 against equipped armor 3 gives "+2" in _BetterColor. Armor
          // 3 against 5 gives "-2" in _WorseColor. Equal values hide the badge.
          int delta = value - currentValue;
          parameter.text = (delta > 0 ? "+" : "") + delta;
          parameter.color = (delta > 0) ? _BetterColor : _WorseColor;

          parameterObject.SetActive(delta != 0);
          break;

        case UISlot.SlotType.Shop:
          parameter.text = value.ToString();
          parameter.color = _ParameterColor;

          parameterObject.SetActive(true);
          break;
      }
      // A hat with zero armor in the hat slot shows no armor badge.
      if (m_currentSlot.slotType == UISlot.SlotType.Hat && value == 0)
        _ArmorObject.SetActive(false);
    }

    /// <summary>
    /// During a drag, the source slot's grid is turned off and the view moves under dragParent.
    /// Ending the drag returns the view to m_currentSlot, which is not the source slot if SetSlot
    /// was called during the drag. Both ways the view snaps to its new parent's origin.
    /// </summary>
    private void SetDragMode(bool drag, UISlot s)
    {
      if (s)
        s.EnableGrid(!drag);
      _CanvasGroup.blocksRaycasts = !drag;
      if (drag)
        m_rectTransform.SetParent(m_dragParent, false);
      else
        m_rectTransform.SetParent(m_currentSlot.transform, false);
      m_rectTransform.localPosition = new Vector3(0, 0, 0);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
      // draggable is checked again on each drag event. The begin and end handlers share
      // m_dragFromSlot.
      if (!draggable)
        return;

      m_dragFromSlot = slot;
      SetDragMode(true, m_dragFromSlot);
    }
    
    void IDragHandler.OnDrag(PointerEventData eventData)
    {
      if (!draggable)
        return;

      Vector3 pos = Vector3.zero;
      // Converts the pointer's screen position into a world point on the item's plane, using the
      // pressing camera, so the item follows the pointer.
      RectTransformUtility.ScreenPointToWorldPointInRectangle(m_rectTransform, eventData.position, eventData.pressEventCamera, out pos);
      transform.position = pos;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
      if (!draggable)
        return;

      // Restores the grid of the slot recorded at drag start, not the current one.
      SetDragMode(false, m_dragFromSlot);
    }
  }
}
