/*
 * Initializes the application when this scene object awakes.
 */
using UnityEngine;

namespace rpg
{
    public class Startup : MonoBehaviour
    {
        void Awake()
        {
            App.Init();
        }
    }
}
