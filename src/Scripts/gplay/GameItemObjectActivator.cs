/*
 * Mirrors this object's enable state onto every child GameItemObject, sending an activation
 * message for each before toggling it.
 */
using UnityEngine;
using rpg.gameobject;
using rpg.game;

namespace rpg
{
//-----------------------------------------------------------------------------
public class GameItemObjectActivator : MonoBehaviour
{
    //-----------------------------------------------------------------------------
    public void OnEnable()
    {
        ProcessGameObjects(true);
    }

    //-----------------------------------------------------------------------------
    public void OnDisable()
    {
        ProcessGameObjects(false);
    }

    //-----------------------------------------------------------------------------
    void ProcessGameObjects(bool activate)
    {
        // Nothing is sent or toggled while no game exists.
        if (App.game == null)
            return;

        var me = gameObject;

        // Inactive children are included, so disabled objects can be switched back on; the object
        // carrying this component is skipped.
        foreach (var gpobj in GetComponentsInChildren<GameItemObject>(true))
        {
            var go = gpobj.gameObject;
            if (go == me)
                continue;
    
            QHEvents.SendM2A_Activate(gpobj.loid, activate);
            
            go.SetActive(activate);
        }
    }
}
//-----------------------------------------------------------------------------
} //namespace rpg
