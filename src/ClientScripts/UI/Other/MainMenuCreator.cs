using rpg.ui;
using UnityEngine;

namespace rpg.ui
{
    public class MainMenuCreator : MonoBehaviour
    {
        private void Awake()
        {
            var menu = ObjectCreator.CreateMainMenu();
            if (menu)
                menu.Init();
        }
    }
}
