using UnityEngine;
using UnityEngine.Events;
using rpg.game;

namespace rpg
{
//-----------------------------------------------------------------------------
public class DecorationEventActions : MonoBehaviour
{
	//-----------------------------------------------------------------------------	
	[SerializeField] string     _EventName;
    [SerializeField] UnityEvent _Actions;


	//-----------------------------------------------------------------------------	
	void Awake()
    {
        // The component is passed back as me, so the handler does not capture this. Every
        // decoration event whose string equals _EventName runs all of the actions.
        GameEvents.SubscribeForEvent(QHEventType.M2A_DecorationEvent, this, (me,e) =>
        {
            if (e.asString == me._EventName)
                me._Actions.Invoke();
        });
    }
}

//-----------------------------------------------------------------------------
} //namespace rpg
