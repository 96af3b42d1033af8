/*
 * Flies a damaging projectile from its spawn point along a straight or parabolic path and bursts
 * on contact. Init stores the attacker, damage and damage type, sets up motion with InitMoving and
 * sends the target position as a "target" net message, which OnMessage turns into the same
 * InitMoving call; only the instance whose Init ran sets m_initialized and so reacts to
 * collisions. Each frame Update adds game time and Move places the fireball from the start
 * position and the total elapsed time. Contact with a solid collider outside the decoration layer
 * sends a hit to a living target other than the shooter, unless _DontDamageHps spares HP items,
 * and then Explode destroys the object, whose OnDestroy spawns the _Explosion effect.
 */
using rpg.game;
using rpg.gameitem;
using System;
using UnityEngine;
using pellavel;
using pellavel.unity;
using pellavel.math;

namespace rpg.gameobject
{
public class Fireball : NetObject , NetObject.IMessage
{
    [SerializeField]
    private float _Speed;
    [SerializeField]
    private Trajectory _Trajectory;
    public enum Trajectory { Line, Parabolic }
    [SerializeField]
    private Aim _Aim;
    public enum Aim { Target, Initial, Initial_Horizontal }
    [SerializeField]
    private float _TargetSpread;
    [SerializeField]
    private float _G = -9.1f; // gravitation acceleration
    [SerializeField]
    private AutoEffect _Explosion;
    [SerializeField]
    private bool _DontDamageHps;

    private string m_attackerLOID;

    private float m_damage;
    private DamageType m_damageType;
    private float m_pushBack;

    private Vector3 m_startPos;
    private Vector3 m_dir;
    private float m_startYSpeed; // for parabolic trajectory
    /// <summary>
    /// Total time in flight; Move derives the position from it instead of stepping, so per-frame
    /// errors never accumulate.
    /// </summary>
    private float m_time;
    private bool m_exploded;

    private Transform m_transform;

    private bool m_initialized;

    void NetObject.IMessage.OnMessage(string message, object param)
    {
        if (message != "target" || !(param is Position))
            return;
        InitMoving(((Position)param).asVector);
    }

    public void Init(string loid, Vector3 targetPos, float damage, DamageType damageType)
    {
        m_attackerLOID = loid;
        m_damage = damage;
        m_damageType = damageType;
        InitMoving(targetPos);
        SendNetMessage("target", new Position(targetPos));
        m_initialized = true;
    }

    protected override void OnDestroy()
    {
        AutoEffect.Create(_Explosion, m_transform);
        base.OnDestroy();
    }

    public void InitMoving(Vector3 targetPos)
    {
        m_transform = transform;
        m_startPos = m_transform.position;
        if (_TargetSpread > 0)
            targetPos += new Vector3(pellavel.math.Random.Default.nextFloatSym * _TargetSpread, 0, pellavel.math.Random.Default.nextFloatSym * _TargetSpread);
        switch (_Aim)
        {
            case Aim.Target:
                m_dir = (targetPos - m_transform.position).normalized;
                break;
            case Aim.Initial:
                m_dir = m_transform.forward;
                break;
            case Aim.Initial_Horizontal:
                m_dir = m_transform.forward;
                // Keeps only the horizontal part of the facing, so the shot flies level.
                m_dir.y = 0;
                m_dir.Normalize();
                break;
        }

        float time = (targetPos - m_transform.position).magnitude / _Speed;
        // Chosen so the vertical offset in CalculateParabolickPos returns to zero when the flight
        // time to the target has passed: distance 20 at speed 10 gives time 2, and with _G -9.1
        // the start speed is 9.1, the offset peaks at 4.55 at t 1 and is 0 again at t 2.
        m_startYSpeed = -_G * time * 0.5f;

        m_transform.forward = m_dir;
    }

    private void Update()
    {
        float deltaTime = GameTime.gameDeltaTime;
        m_time += deltaTime;

        Move(m_time);
    }

    public void Move(float time)
    {
        switch (_Trajectory)
        {
            case Trajectory.Line:
                m_transform.position = m_startPos + m_dir * (_Speed * time);
                break;
            case Trajectory.Parabolic:
                Vector3 prevPos = CalculateParabolickPos(time);
                // Samples the curve 0.01 s ahead so the fireball faces along its path.
                Vector3 nextPos = CalculateParabolickPos(time + 0.01f);
                m_transform.position = prevPos;
                m_transform.forward = (nextPos - prevPos).normalized;
                break;
        }
    }

    private Vector3 CalculateParabolickPos(float time)
    {
        float t = time;
        Vector3 p = m_startPos + m_dir * (_Speed * t);
        float dy = m_startYSpeed * t + _G * t * t * 0.5f;
        p.y += dy;
        return p;
    }

    private void OnTriggerEnter(Collider c) // local 
    {
        if (!m_initialized || m_exploded || c.isTrigger)
            return;
        if (c.gameObject.layer == Layers.decorationPhysics)
            return; // fireball will fly over trees     

        // hit proper target?
        GameItemObject gio = c.GetComponentInParent<GameItemObject>();
        if (gio)
        {
            if (gio is DropObject) // ignore dropped objects
                return;
            SceneTarget t = gio.sceneTarget;
            if (t != null)
            {
                // Dead targets and the shooter are flown through without exploding.
                if (!t.alive || t.loid == m_attackerLOID)
                    return;
                if (!_DontDamageHps || t.lo.gameItem.type != GameItem.Type.HP)
                    QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams() { target = t.loid, damage = m_damage, damageType = m_damageType } );
            }
        }
        Explode();
    }

    private void Explode()
    {
        if (m_exploded)
            return;
        m_exploded = true;
        ObjectHelper.Destroy(this);
    }
}

} // namespace rpg.gameobject
