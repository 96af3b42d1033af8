/*
 * Invokes a configured UnityEvent once, after the game time summed over this component's Update
 * calls reaches a delay taken from the inspector in Awake. Calling SetDelay before that point
 * changes the threshold.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimedActions : MonoBehaviour
{
    [SerializeField]
    float _Delay = default(float);
    [SerializeField]
    UnityEvent _Actions = default(UnityEvent);

    float m_delay;
    float m_time;
    bool m_done;

    void Awake()
    {
        m_delay = _Delay;
    }

    public void SetDelay(float delay)
    {
        m_delay = delay;
    }

    void Update()
    {
        if (m_done)
        {
            return;
        }

        // Time advances by pellavel.GameTime.gameDeltaTime rather than Time.deltaTime.
        m_time += pellavel.GameTime.gameDeltaTime;
        if (m_time < m_delay)
        {
            return;
        }

        _Actions.Invoke();
        // One-shot: once set, Update returns early and the actions never fire again.
        m_done = true;
    }
    
}
