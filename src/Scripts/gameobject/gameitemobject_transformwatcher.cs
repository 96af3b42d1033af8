/*
 * Writes the object's position to its location state whenever it has moved more than 0.01 on any
 * axis since the last write; rotation-only changes are not written.
 */
using rpg.game;
using UnityEngine;
using pellavel;

namespace rpg.gameobject
{
public class GameItemObjectTransformWatcher : MonoBehaviour
{
    private GameItemObject m_gio;
    private Transform m_transform;
    private Vector3 m_lastPos;

    const float SAME_POSITION_DELTA = 0.01f;

    private void Awake()
    {
        m_gio = GetComponent<GameItemObject>();
        m_transform = transform;
        m_lastPos = transform.position;
    }

    private void Update()
    {
        Vector3 curPos = m_transform.position;
        if (Mathf.Abs(curPos.x - m_lastPos.x) <= SAME_POSITION_DELTA && Mathf.Abs(curPos.z - m_lastPos.z) <= SAME_POSITION_DELTA
            && Mathf.Abs(curPos.y - m_lastPos.y) <= SAME_POSITION_DELTA)
        { // not moving
            return;
        }
        m_gio.UpdatePosition();
        // The reference point moves only on a write, so slow drift adds up: 0.005 per frame
        // triggers a write on the third frame.
        m_lastPos = curPos;
    }
}

} // rpg.gameobject
