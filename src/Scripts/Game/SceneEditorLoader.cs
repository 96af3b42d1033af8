using UnityEngine;
using pellavel;
using pellavel.game;
using pellavel.unity;

namespace rpg
{    
    public class SceneEditorLoader : MonoBehaviour
    {
    }    
}
