/*
 * Base component for items held in hand. It stores the game item it represents and offers an empty
 * virtual Update for subclasses.
 */
using UnityEngine;

namespace rpg.gameobject
{
    public class InHandItem : MonoBehaviour
    {
        public gameitem.GameItem gameItem { get; private set; }
        public void SetGameItem(gameitem.GameItem gi)
        {
            gameItem = gi;
        }

        protected virtual void Update()
        {
        }
    }
}
