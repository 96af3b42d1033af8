/*
 * Shows an experience number in an effect. Create sets the amount on the spawned instance, and
 * OnSetGameplay writes it to the text.
 */
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;

namespace rpg
{

//-----------------------------------------------------------------------------
public class ExperienceEffect : AutoEffectRPG
{
	//-----------------------------------------------------------------------------	
	[SerializeField] RectTransform _UI = null;
    [SerializeField] Text          _ExperienceText = null;

    //-----------------------------------------------------------------------------	
    int m_experience;

    //-----------------------------------------------------------------------------
    protected override void OnSetGameplay()
    {
        base.OnSetGameplay();

        // A zero or negative amount leaves the prefab's text untouched.
        if (_ExperienceText && m_experience > 0)
            _ExperienceText.text = m_experience.ToString();

        // _UI must be assigned. Overriding sorting lets the child canvas sort on its own rather
        // than inherit its parent's order.
        var c = _UI.GetComponentInChildren<Canvas>();

        if (c)
            c.overrideSorting = true;
    }

    //=============================================================================
    public static ExperienceEffect Create(int experience, ExperienceEffect expEffect, Transform transform)
    {
        // Returns null when the spawned effect is not an ExperienceEffect.
        var effect = Create(expEffect, transform) as ExperienceEffect;
        if (!effect)
            return null;

        // The text shows this value only if OnSetGameplay runs after this assignment.
        effect.m_experience = experience;
        return effect;
    }
}
//-----------------------------------------------------------------------------
} //namespace rpg
