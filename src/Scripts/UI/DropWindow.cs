/*
 * Asks how many items from a stack to drop. Reset sets the icon and a slider running from 1 to the
 * stack size, starting at the full amount, and the label mirrors the slider as an integer. UI_Drop
 * reports the truncated slider value through drop. While the window is open, holding horizontal
 * navigation changes the amount, faster the longer it is held.
 */
using System;
using pellavel;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
  public class DropWindow : Window
  {
    [SerializeField]
    private Slider _AmountSlider;
    [SerializeField]
    private Text _Amount;
    [SerializeField]
    private Image _ItemIcon;
    [SerializeField]
    private Button _DropButton;
    [SerializeField]
    private Animator _Animator;
    public Action<int> drop;
    private const float FIRST_REPEAT_INTERVAL = 0.5f;
    private const float REPEAT_INTERVAL = 0.15f;
    private float m_onChangeAmountTime;
    private int m_step;
    private int m_repeatCount;

    protected override void Awake()
    {
      base.Awake();
      Localization.LocalizeUI(this.gameObject);
      this._AmountSlider.onValueChanged.AddListener((UnityEngine.Events.UnityAction<float>) (value => this._Amount.text = ((int) value).ToString()));
    }

    public void Reset(Sprite icon, int maxAmount)
    {
      this._ItemIcon.sprite = icon;
      this._AmountSlider.minValue = 1f;
      this._AmountSlider.maxValue = (float) maxAmount;
      this._AmountSlider.value = (float) maxAmount;
    }

    protected override void OnOpenWindow()
    {
      this._Animator.SetBool("display", true);
      UI.Select((Selectable) this._DropButton);
    }

    protected override void OnCloseWindow()
    {
      this._Animator.SetBool("display", false);
    }

    public override void ManualUpdate(float dt)
    {
      base.ManualUpdate(dt);
      if (!this.open || UI.input == null)
        return;
      if (!UI.input.uiNavigation.pressed)
      {
        // Letting go of navigation resets the acceleration, so the next press starts again with a
        // single step.
        this.m_step = 0;
        this.m_repeatCount = 0;
        this.m_onChangeAmountTime = 0.0f;
      }
      else
      {
        float x = UI.input.uiNavigation.axes.x;
        // Horizontal input smaller than 0.1 in magnitude is ignored.
        if ((double) Mathf.Abs(x) < 0.100000001490116)
          return;
        int amountStep;
        // The first frame of a press moves the amount by 1 straight away.
        if (this.m_step == 0)
        {
          amountStep = 1;
          ++this.m_step;
        }
        else
        {
          this.m_onChangeAmountTime += dt;
          if (this.m_step == 1)
          {
            // After the press has been held for 0.5 seconds, the timer is preset to one repeat
            // interval so that a step happens on that frame. Repeats then follow every 0.15
            // seconds.
            if (this.m_onChangeAmountTime < FIRST_REPEAT_INTERVAL)
              return;
            ++this.m_step;
            this.m_onChangeAmountTime = REPEAT_INTERVAL;
          }
          int repeats = Mathf.FloorToInt(this.m_onChangeAmountTime / REPEAT_INTERVAL);
          this.m_repeatCount += repeats;
          this.m_onChangeAmountTime -= (float) repeats * REPEAT_INTERVAL;
          // Once more than five repeats build up in one phase, the next phase begins with a larger
          // step.
          if (this.m_repeatCount > 5)
          {
            ++this.m_step;
            this.m_repeatCount = 0;
          }
          // Step per repeat by phase: phase 2 gives 1, phase 3 gives 5, phase 4 gives 25 and later
          // phases 100. Example: in phase 3, a 0.32 s frame covers 2 repeats, moves the amount by
          // 10 and carries 0.02 s over.
          amountStep = repeats * (this.m_step != 2 ? (this.m_step != 3 ? (this.m_step != 4 ? 100 : 25) : 5) : 1);
        }
        // Negative x lowers the amount. The slider keeps the value between its minimum and
        // maximum.
        if ((double) x < 0.0)
          this._AmountSlider.value -= (float) amountStep;
        else
          this._AmountSlider.value += (float) amountStep;
      }
    }

    public void UI_Drop()
    {
      Action<int> drop = this.drop;
      if (drop == null)
        return;
      drop((int) this._AmountSlider.value);
    }
  }
}
