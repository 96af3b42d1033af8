/*
 * Keeps inspector references to debug controls: an item type dropdown, a hero level label, a
 * debug-info toggle, a hero health input and a log layout group.
 */
using rpg.game;
using rpg.gameitem;
using TMPro;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui { 
  // Handle general debug info.
  public class DebugWindow : MonoBehaviour {
    
    [SerializeField] private Dropdown _ItemType;
    [SerializeField] private Text _HeroLevel;
    [SerializeField] private Toggle _ShowDebugInfo;

    [SerializeField] private InputField _HeroHealthField;

    [SerializeField] private VerticalLayoutGroup _Log;

    public void SetGame(Gameplay game) {
    }
  }

}
