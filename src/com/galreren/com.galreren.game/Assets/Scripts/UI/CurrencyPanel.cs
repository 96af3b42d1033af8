/*
 * Displays four currency counters that count toward new amounts over time. UpdateCurrency picks a
 * counter by item id, starts its lerp and plays its feedback effects. Every frame, Update advances
 * all four lerps with real delta time and writes each floored value into its counter text.
 * GetCurrencyPos gives the world position that items fly to.
 */
using TMPro;
using pellavel.unity;
using pellavel.utils;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
  // Handles showing currency window.
  public class CurrencyPanel : MonoBehaviour {

    // === PRIVATE ===

    private pellavel.math.LerpFloat m_sc = new pellavel.math.LerpFloat();
    /// <summary>
    /// Each currency has its own lerp; wood uses the R1 pair and stone uses R2.
    /// </summary>
    private pellavel.math.LerpFloat m_hc = new pellavel.math.LerpFloat();
    private pellavel.math.LerpFloat m_r1 = new pellavel.math.LerpFloat();
    private pellavel.math.LerpFloat m_r2 = new pellavel.math.LerpFloat();

    
    [System.Serializable]
    private class Currency {
      public Text _Counter;
      public Animator _Animator;
      public ParticleSystem _Particles;
      public ParticlesUpdater _ParticlesUpdater;
      public Transform _FlyPoint;
    }

    [SerializeField] private Currency _SC;
    [SerializeField] private Currency _HC;
    [SerializeField] private Currency _R1;
    [SerializeField] private Currency _R2;
    
    private void Update() {
      UpdateValues(pellavel.GameTime.realDeltaTime);
    }
    
    /// <summary>
    /// Unknown ids change nothing and play no effect. A ParticleSystem takes precedence, and the
    /// ParticlesUpdater plays only when no system is assigned.
    /// </summary>
    public void UpdateCurrency(string currencyID, int amount, float duration) {
      Currency t = null;
      switch (currencyID) {
        case "item_sc":
          m_sc.AdvanceTo(amount, duration);
          t = _SC;
          break;
        case "item_hc":
          m_hc.AdvanceTo(amount, duration);
          t = _HC;
          break;
        case "item_wood":
          m_r1.AdvanceTo(amount, duration);
          t = _R1;
          break;
        case "item_stone":
          m_r2.AdvanceTo(amount, duration);
          t = _R2;
          break;
      }

      if (t != null) {
        if (t._Animator) {
          t._Animator.SetTrigger("play");
        }
        if (t._Particles) {
          t._Particles.Play();
        } else if (t._ParticlesUpdater) {
          t._ParticlesUpdater.Play();
        }
      }
    }

    /// <summary>
    /// Sets all four values from the hero's backpack through SetValue instead of AdvanceTo, using
    /// the same four shop item ids as UpdateCurrency.
    /// </summary>
    public void ForceUpdatePanel_Backpack(rpg.gameitem.Hero hero) {
      var bp = hero.backpack;
      
      m_sc.SetValue(bp.GetAmount(Shop.GetStoreGameItem("item_sc")));
      m_hc.SetValue(bp.GetAmount(Shop.GetStoreGameItem("item_hc")));
      m_r1.SetValue(bp.GetAmount(Shop.GetStoreGameItem("item_wood")));
      m_r2.SetValue(bp.GetAmount(Shop.GetStoreGameItem("item_stone")));
    }

    private void UpdateValues(float dt) {
      UpdateCurrency(m_sc, _SC, dt);
      UpdateCurrency(m_hc, _HC, dt);
      UpdateCurrency(m_r1, _R1, dt);
      UpdateCurrency(m_r2, _R2, dt);
    }

    public Vector3 GetCurrencyPos(string currencyID) {
      switch (currencyID) {
        case "item_sc": return _SC._FlyPoint.position;
        case "item_hc": return _HC._FlyPoint.position;
        case "item_wood": return _R1._FlyPoint.position;
        case "item_stone": return _R2._FlyPoint.position;
        // Unknown ids fall back to the world origin.
        default: return Vector3.zero;
      }
    }
    private void UpdateCurrency(pellavel.math.LerpFloat lf, Currency c, float dt) {
      lf.Update(dt);
      if (c._Counter) {
        // Floors rather than rounds, so a lerp value of 41.7 shows "41".
        c._Counter.text = Mathf.FloorToInt(lf.value).ToString();
      }
    }

  }

}
