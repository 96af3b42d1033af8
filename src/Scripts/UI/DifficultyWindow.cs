/*
 * Lets the player choose a difficulty from a three-entry list. The list index maps to a difficulty
 * through GAME_DIFFICULTIES, only the matching object in _Difficulties is shown, and UI_OnSelected
 * reports the choice through selectDifficulty.
 */
using rpg.game;
using System;
using pellavel;
using UnityEngine;

namespace rpg.ui
{
  public class DifficultyWindow : Window
  {
    private static readonly GameDifficulty[] GAME_DIFFICULTIES = new GameDifficulty[3]
    {
      GameDifficulty.Easy,
      GameDifficulty.Normal,
      GameDifficulty.Hard
    };
    [SerializeField]
    private ListControl _SelectDifficulty;
    [SerializeField]
    private GameObject[] _Difficulties;
    public Action<GameDifficulty> selectDifficulty;

    protected override void Awake()
    {
      base.Awake();
      this._SelectDifficulty.onSelectedIndexChanged += new Action<int>(this.UpdateDifficulties);
      // Gives the list three entries, one per difficulty, with null labels.
      this._SelectDifficulty.SetValues(new string[DifficultyWindow.GAME_DIFFICULTIES.Length]);
    }

    protected override void OnOpenWindow()
    {
      // Every opening starts on index 1, which is Normal.
      this._SelectDifficulty.selectedIndex = 1;
      this.UpdateDifficulties(1);
    }

    public void UI_OnSelected()
    {
      Action<GameDifficulty> selectDifficulty = this.selectDifficulty;
      if (selectDifficulty == null)
        return;
      selectDifficulty(DifficultyWindow.GAME_DIFFICULTIES[this._SelectDifficulty.selectedIndex]);
    }

    private void UpdateDifficulties(int index)
    {
      // _Difficulties needs an entry for every list index from 0 to 2.
      this._Difficulties.ForEach<GameObject>((Action<GameObject>) (o => o.SetActive(false)));
      this._Difficulties[index].SetActive(true);
    }
  }
}
