/*
 * Creates and initializes the main menu once this component awakes.
 */
using rpg.ui;
using UnityEngine;

namespace rpg.ui
{
    public class MainMenuCreator : MonoBehaviour
    {
        private void Awake()
        {
            ObjectCreator.CreateMainMenu().Init();
        }
    }
}
