/*
 * Shows one icon, whose sprite the owner sets from outside.
 */
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;

namespace rpg.ui
{

// ##################################################################################################################
// #                                                                                                                #
// #     Displays in top left corner of some window.                                                                #
// #     Set window icon                                                                                            #
// #                                                                                                                #
// ##################################################################################################################
public class HeroSocialSign:MonoBehaviour
{
	[SerializeField] private Image			_Icon;
	
	/// <summary>
	/// Passing null leaves the image without a sprite.
	/// </summary>
	public void	SetIcon(Sprite icon)
	{
		_Icon.sprite = icon;
	}
}

} // namespace rpg.ui
