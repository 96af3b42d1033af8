/*
 * Edits the hero's appearance. Four list controls pick the hair, glasses, mask and body indices.
 * Each change writes into the current customisation and re-renders the preview image, and
 * finishing hands the customisation to customisationComplete.
 */
using rpg.gameitem;
using System.Linq;
using TMPro;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
  // Customisation view.
  public class CustomisationWindow : Window {

    // === PUBLIC ===

    public System.Action<Hero.Customisation> customisationComplete;
    public System.Action onCloseWindow;

    // === PRIVATE ===

    [SerializeField] private Image _HeroImage;

    [SerializeField] private ListControl _Hair;
    [SerializeField] private ListControl _Glasses;
    [SerializeField] private ListControl _Mask;
    [SerializeField] private ListControl _Body;

    private HeroCustomisationRender m_render;
    private Hero.Customisation m_customisation;
    
    protected override void Awake() {
      base.Awake();

      // Cleared so that the first Redraw never destroys the texture of a sprite assigned in the
      // editor.
      _HeroImage.sprite = null;

      onClose += (w) => { onCloseWindow?.Invoke(); };

      _Hair.onSelectedIndexChanged += (index) => {
        m_customisation.hair = index;
        Redraw();
      };
      // The array only sizes the list to the shop's option count; its entries are empty.
      _Hair.SetValues(new string[GlobalParams.shop.hairCount]);
      _Glasses.onSelectedIndexChanged += (index) => {
        m_customisation.glasses = index;
        Redraw();
      };
      _Glasses.SetValues(new string[GlobalParams.shop.glassesCount]);
      _Mask.onSelectedIndexChanged += (index) => {
        m_customisation.mask = index;
        Redraw();
      };
      _Mask.SetValues(new string[GlobalParams.shop.maskCount]);
      _Body.onSelectedIndexChanged += (index) => {
        m_customisation.body = index;
        Redraw();
      };
      _Body.SetValues(new string[GlobalParams.shop.bodyCount]);
    }

    /// <summary>
    /// Both callbacks are dropped so that handlers set by one opener do not fire after a later
    /// open.
    /// </summary>
    protected override void AfterCloseWindow() {
      customisationComplete = null;
      onCloseWindow = null;
    }

    private void OnDestroy() {
      ObjectHelper.Destroy(m_render);
    }

    /// <summary>
    /// Pushes the stored indices back into the list controls.
    /// </summary>
    public void Reset()  {
      _Hair.selectedIndex = m_customisation.hair;
      _Glasses.selectedIndex = m_customisation.glasses;
      _Mask.selectedIndex = m_customisation.mask;
      _Body.selectedIndex = m_customisation.body;
    }

    public void UI_FinishCustomisation() {
      customisationComplete?.Invoke(m_customisation);
    }

    protected override void OnOpenWindow() {
      UI.Select(_Hair.selectable);
      Redraw();
    }

    /// <summary>
    /// The renderer is created on first use and kept until OnDestroy. The previous sprite's texture
    /// is destroyed before the new sprite is built, so redraws do not pile up textures.
    /// </summary>
    private void Redraw() {
      if (m_render == null) {
        m_render = ObjectCreator.CreateHeroCustomisationRender();
        m_render.Init(1024);
      }

      Texture2D t = m_render.Render(m_customisation);
      if (_HeroImage.sprite) {
        Destroy(_HeroImage.sprite.texture);
      }
      _HeroImage.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.zero);
    }

  }

}
