/*
 * Moves a thrown axe at _Speed in a straight, level line from the throw point to where the target
 * stood at the moment of Throw, then removes it; before Throw it stays still, and a null target
 * destroys it at once.
 */
using System;
using UnityEngine;
using pellavel;

namespace rpg.gameobject
{
public class Axe : MonoBehaviour
{
    public float _ThrowSector = 30;

    public float _ThrowDistance = 20;

    public float _Speed = 5; // meters per second

    public int _Damage = 50;

    private float m_flyTime = 1;

    private Vector3 m_fromPoint;
    private Vector3 m_toPoint;

    private float m_time;
    private Transform m_transform;

    private bool m_thrown;
    private bool m_destroy;

    public void Throw(Vector3 fromPoint, SceneTarget target)
    {
        if (target == null)
        {
            Destroy(gameObject);
            return;
        }

        m_fromPoint = fromPoint;
        m_toPoint = target.GetPosition();
        m_toPoint.y = m_fromPoint.y;
        m_transform = transform;

        Vector3 v = m_toPoint - m_fromPoint;
        v.Normalize();

        m_transform.rotation = Quaternion.FromToRotation(Vector3.forward, v);

        float distance = (m_toPoint - m_fromPoint).magnitude;
        // Flight length in seconds, e.g. 10 m at 5 m/s gives 2 s.
        m_flyTime = distance / _Speed;

        m_thrown = true;
    }

    private void OnDestroy()
    {
    }

    private void Update()
    {
        if (m_destroy)
        {
            Destroy(gameObject);
            return;
        }

        if (!m_thrown)
            return;
        m_time += Time.deltaTime;

        if (m_time >= m_flyTime)
        {
            m_time = m_flyTime;
            // Clamps to the end so Lerp lands exactly on the target; destruction waits for the
            // next frame so the final position is shown.
            m_destroy = true;
        }

        Vector3 pos = Vector3.Lerp(m_fromPoint, m_toPoint, m_time / m_flyTime);
        m_transform.position = pos;
    }
}

} // rpg.gameobject
