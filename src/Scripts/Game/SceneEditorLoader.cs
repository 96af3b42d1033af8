/*
 * An empty component: it declares no fields or methods.
 */
using UnityEngine;
using pellavel;
using pellavel.unity;

namespace rpg
{    
    public class SceneEditorLoader : MonoBehaviour
    {
    }    
}
