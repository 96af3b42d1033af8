/*
 * Presents a hat item in the scene, exposing its game item as a Hat and inspector flags saying
 * whether glasses, maks and hair should be hidden.
 */
using rpg.gameitem;
using pellavel;
using rpg.game;
using pellavel.unity;
using UnityEngine;

namespace rpg.gameobject
{
public class HatObject : GameItemObject
{
    public Hat hat { get { return gameItem as Hat; } }
    [SerializeField]
    private bool _HideGlasses;
    public bool hideGlasses { get { return _HideGlasses; } }
    [SerializeField]
    private bool _HideMaks;
    public bool hideMaks { get { return _HideMaks; } }
    [SerializeField]
    private bool _HideHair = true;
    public bool hideHair { get { return _HideHair; } }
}

} // namespace rpg.gameobject
