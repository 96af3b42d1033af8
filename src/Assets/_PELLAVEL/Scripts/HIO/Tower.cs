/*
 * Turret that works only on the master client. It collects living scene targets from a detector
 * trigger, keeps one current target, turns toward it and fires a networked shell whenever the
 * enemy's attack interval has passed. Init creates the enemy stats item from _EnemyID. Each frame,
 * Update removes dead targets and drops the current target if it has left or died. It then takes
 * the first listed target still inside and aims. It fires only once the remaining angle is within
 * the fire tolerance. With a cannon, an inactive probe shell supplies the launch direction to turn
 * toward.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using pellavel.unity;
using rpg.gameitem;
using rpg.game;
using pellavel;

namespace rpg.gameobject
{
	public class Tower : HPObject
	{
		class Target
		{
			public string loid;
			public SceneTarget target;
			/// <summary>
			/// Targets that leave stay listed with this flag false, so re-entry reuses the entry.
			/// </summary>
			public bool inTrigger;
		}

		[SerializeField] private string _EnemyID;
		[SerializeField] private string _ShellPrefab;
		[SerializeField] private Transform _FirePoint;
		[SerializeField] private UnityEngine.Events.UnityEvent _FireActions;
		[SerializeField] private TriggerActions _TargetDetector;
		[SerializeField] private Transform _Turret;
		[SerializeField] private float _TurretRotSpeed;
		[SerializeField] private float _TurretFireDelta;
		[SerializeField] private Transform _Cannon;

		Enemy m_enemy;
		List<Target> m_targets = new List<Target>(8);
		Transform m_transform;
		float m_lastFireTime;
        Target m_currentTarget;
		float m_targetAngleDelta;
		Fireball m_shell;

		protected override void Init()
		{
			base.Init();
			m_enemy = GameItemManager.CreateGameItem<Enemy>(_EnemyID);
			m_lastFireTime = -m_enemy.attackInterval;
			m_transform = transform;

			if (App.isMaster)
			{
				_TargetDetector.onEnterActions += OnTargetEnter;
				_TargetDetector.onExitActions += OnTargetExit;
				if (_Cannon)
				{
					// The probe shell is created once, kept inactive and parented to the tower,
					// and is only positioned during Aim.
					m_shell = NetObject.Create<Fireball>(_ShellPrefab, _FirePoint.position, _FirePoint.rotation);
					m_shell.gameObject.SetActive(false);
					m_shell.transform.SetParent(m_transform);
				}
			}
		}

		void OnTargetEnter(Collider c)
		{
			if (!initialized || !App.isMaster)
				return;
			
			var t = GameHelpers.GetSceneTarget(c);
			if (!t || !t.alive)
				return;

			// An entry is added only for a living target; a known loid just has its flag set
			// again.
			var target = GetTarget(t.loid);
			if (target != null)
				target.inTrigger = true;
			else
				m_targets.Add(new Target() { loid = t.loid, target = t, inTrigger = true });
		}

		void OnTargetExit(Collider c)
		{
			if (!initialized || !App.isMaster)
				return;

			var t = GameHelpers.GetSceneTarget(c);
			if (!t)
				return;
		
			var target = GetTarget(t.loid);
			if (target != null)
				target.inTrigger = false;
		}

		void Update()
		{
			if (!initialized || !App.isMaster)
				return;
		
			var dt = GameTime.gameDeltaTime;
			m_lastFireTime += dt;
			UpdateTargets();
			Aim(dt);
			// Firing needs all three: a full interval since the last shot, a current target, and
			// aim within tolerance.
			if (m_lastFireTime >= m_enemy.attackInterval && m_currentTarget != null && IsAimed())
			{
				// The timer restarts at each shot; with an interval of 2, the next shot comes 2 s
				// or more later.
				m_lastFireTime = 0;
				var s = NetObject.Create<Fireball>(_ShellPrefab, _FirePoint.position, _FirePoint.rotation);
				if (s)
					s.Init(loid, 
						m_currentTarget.target.GetTargetPosition(), 
						m_enemy.damage,
						DamageType.Hit);
			}
		}

		bool IsAimed()
		{
			if (!_Turret)
				return true;
			// With no turret, there is nothing to rotate, so aim always counts as done.
			return m_targetAngleDelta <= _TurretFireDelta;
		}

		void Aim(float dt)
		{
			if (m_currentTarget == null)
				return;

			if (_Turret)
			{
				var targetPos = m_currentTarget.target.GetTargetPosition();
				var targetDir = targetPos - m_transform.position;
				// The direction is flattened to the horizontal plane before the cannon's probe may
				// replace it.
				targetDir.y = 0;
				targetDir.Normalize();
				if (_Cannon)
				{
					// The probe is placed at the fire point facing the target, set moving and
					// moved by zero time. Its resulting forward becomes the direction the cannon
					// turns to.
					m_shell.transform.forward = targetDir;
					m_shell.transform.position = _FirePoint.position;
					m_shell.InitMoving(targetPos);
					m_shell.Move(0);
					targetDir = m_shell.transform.forward;
				}

				var h = _Cannon ? _Cannon.forward : _Turret.forward;
				// The turn is limited to _TurretRotSpeed degrees per second; at 90 and dt 0.02
				// that is 1.8 degrees.
				var newDir = Vector3.RotateTowards(h, targetDir, _TurretRotSpeed * Mathf.Deg2Rad * dt, 0);
				if (_Cannon)
				{
					// The turret turns only around the vertical, using the flattened direction,
					// while the cannon takes the full direction including pitch.
					var p = newDir; p.y = 0;
					_Turret.forward = p;
					_Cannon.forward = newDir;
				}
				else
					_Turret.forward = newDir;
				
				// The angle still left after this frame's turn, which IsAimed compares with
				// _TurretFireDelta.
				m_targetAngleDelta = Vector3.Angle(newDir, targetDir);
			}
		}

		/// <summary>
		/// Returns the first listed entry still inside the trigger, or null.
		/// </summary>
		Target GetTarget()
		{
			foreach (var t in m_targets)
			{
				if (t.inTrigger)
					return t;
			}

			return null;
		}

		void UpdateTargets()
		{
			// Iterates backwards so that removing an entry does not skip the next index.
			for (int i = m_targets.Count - 1; i >= 0; --i)
			{
				if (!m_targets[i].target.alive)
					pellavel.utils.Array.UnstableRemoveAt(m_targets, i);
			}

			if (m_currentTarget != null)
			{
				if (!m_currentTarget.inTrigger || !m_currentTarget.target.alive)
					m_currentTarget = null;
			}

			if (m_currentTarget == null)
				m_currentTarget = GetTarget();
		}

		Target GetTarget(string loid)
		{
			return m_targets.FirstOrDefault(t => t.loid == loid);
		}
	}
}
