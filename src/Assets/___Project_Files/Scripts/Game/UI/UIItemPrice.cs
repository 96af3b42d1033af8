/*
 * Shows a price: the currency item's icon and the required amount, colored by whether the hero's
 * backpack holds enough of it. In sell mode the amount always uses the enough color, while the
 * enough flag still reflects the backpack.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
  public class UIItemPrice : MonoBehaviour
  {
    [SerializeField] private Image _Icon;
    [SerializeField] private Text _Amount;
    [SerializeField] private Color _EnoughColor;
    [SerializeField] private Color _InsufficientColor;

    private gameitem.GameItem m_gameItem;
    private int m_amount;
    private gameitem.Hero m_hero;

    private bool m_sellMode;
    
    public gameitem.GameItem gameItem { get { return m_gameItem; } }
    public int amount { get { return m_amount; } }
    public bool enough { get; private set; }
    public Vector3 currencyPos { get { return _Icon.rectTransform.position; } }
    public Sprite spriceIcon { get { return _Icon.sprite; } }

    public void Init(gameitem.Hero hero, gameitem.GameItem gi, int amount, bool sellMode)
    {
      m_hero = hero;
      m_gameItem = gi;
      m_amount = amount;
      m_sellMode = sellMode;
      _Icon.sprite = gi ? gi.LoadIcon() : null;

      UpdatePrice();
    }

    public void UpdatePrice()
    {
      _Amount.enabled = false;
      
      if (!m_gameItem) return;

      _Amount.enabled = true;
      _Amount.text = amount.ToString();
      // Recomputed on every call. For example, a cost of 10 with 7 in the backpack gives false. A
      // null item returns earlier and leaves enough at its previous value.
      enough = m_hero.backpack.GetAmount(gameItem) >= amount;

      // switch cost color if needed
      _Amount.color = enough || m_sellMode ? _EnoughColor : _InsufficientColor;
    }
  }
}
