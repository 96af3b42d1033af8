/*
 * Holds an inspector-assigned GameItemObject reference and exposes it read-only to code that finds
 * this component.
 */
using rpg.game;
using pellavel;
using UnityEngine;

namespace rpg.gameobject
{
	//--------------------------------------------------------------------------------
	public class TouchRaycastTarget : MonoBehaviour {
		[SerializeField] GameItemObject _GameObject;

		//--------------------------------------------------------
		public GameItemObject gameItemObject			{ get { return _GameObject; } }
    }
}
