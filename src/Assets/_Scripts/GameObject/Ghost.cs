/*
 * Drives a flying attacker that circles its owner, dives at the enemy nearest the owner and flies
 * off again, mirroring its flight to coop peers. The initialized instance picks targets and moves
 * through State values, blending one state's destination into the next over
 * _TrajectoryTransitionDuration. Copies whose initialized flag is false only lerp toward positions
 * received as "pos" messages. Each frame Update chooses or drops a target, then Move steers toward
 * the blended destination and broadcasts the result. Finish sends the ghost back to circling once
 * its time, owner or owner's life runs out.
 */
using NetObject = rpg.gameobject.NetObject;
using rpg.game;
using pellavel;
using pellavel.math;
using pellavel.utils;
using rpg.location;
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;

namespace rpg.gameobject
{
	//--------------------------------------------------------------------------------
	public class Ghost : AutoDamageRepeatTrigger, NetObject.IMessage {
		[SerializeField] float _Speed;
		[SerializeField] float _FlyHeight;
		[SerializeField] float _FlyToAttackHeightDistance;
		[SerializeField] float _RotationSpeed;
		[SerializeField] float _AttackInterval;
		[SerializeField] float _TrajectoryTransitionDuration;
		[SerializeField] float _TrajectoryCircleRadius;
		[SerializeField] float _TargetDetectionRadius;
		[SerializeField] UnityEngine.Events.UnityEvent _FinishActions;

		enum State {
			None				= 0,
			RoundOwnerTarget	= 1,
			Target				= 2,
			FromTarget			= 3,
			RoundOwner			= 4
		};

		GameItemObject m_owner;
		Collider[] m_colliders				= new Collider[16];
		float m_timeSinceLastAttack			= 0.0f;
		Vector3 m_netDesiredPos;
		bool m_waitForDestroy				= false;
		SceneTarget m_target;
		State m_state;
		State m_nextState					= State.None;
		float m_tStateTime					= 0.0f;
		float m_transitionTime				= 0.0f;
		float m_transitionDuration			= 0.0f;
		float m_circleAngleSpeed			= 0.0f;
		float m_roundAngle					= 0.0f;
		Vector3 m_ownerPos;
		Vector3 m_directionDir;
		float m_attackHeight				= 0.0f;

		//--------------------------------------------------------
		void NetObject.IMessage.OnMessage(string message, object param) {
			switch (message) {
			case "pos":
				if (param is Position) {
					m_netDesiredPos = ((Position)param).asVector;
				}
				break;
			case "finish":
				Finish();
				break;
			}
		}

		//--------------------------------------------------------
		void Awake() {
			// Degrees per second needed to lap the circle at _Speed: 360 divided by the lap time,
			// which is circumference over speed. With radius 2 and speed 4 a lap takes about 3.14
			// s, giving roughly 114.6 degrees per second. This runs before Init raises _Speed, so
			// it uses the unmodified speed.
			m_circleAngleSpeed = 360.0f / (2.0f * Mathf.PI * _TrajectoryCircleRadius / _Speed);
		}

		//----------------------------------------------------------------------
		void OnStart() {
			m_netDesiredPos = transform.position;
		}

		//--------------------------------------------------------
		public void Init(string ownerLoid, float damage, DamageType damageType, float duration, int index, int totalCount) {
			Init(ownerLoid, damage, damageType, duration, 0.0f);

			// Destruction is scheduled two seconds past duration, which leaves time for the
			// movement Update keeps running after Finish.
			Destroy(gameObject, duration + 2.0f);
			m_owner			= GameItemObject.GetByLOID(ownerLoid);
			// Without an owner the circle centre is placed high above the origin, and Update
			// treats the missing owner as finished.
			m_ownerPos		= m_owner ? m_owner.transform.position : Vector3.up * 1000.0f;
			m_state			= State.RoundOwner;
			// Starting the timer at 90% of the interval makes the first target search happen after
			// a tenth of _AttackInterval.
			m_timeSinceLastAttack = _AttackInterval * 0.9f;
			// Spreads the ghosts of one cast around the circle and varies them slightly. Index 1
			// of 4 gives t = 0.25, a starting angle of 90 degrees, and speed and rotation speed
			// raised by 2.5%.
			float t			= (float)index / (float)totalCount;
			m_roundAngle	= 360.0f * t;
			_RotationSpeed += _RotationSpeed * 0.1f*t;
			_Speed += _Speed * 0.1f * t;
		}

		//--------------------------------------------------------
		Vector3 Move(float dt, State state) {
			switch (state) {
			case State.RoundOwnerTarget: {
				// The angle advances only when this is the current state, so evaluating it as the
				// pending state does not step it.
				if (m_state == State.RoundOwnerTarget) {
					m_roundAngle += m_circleAngleSpeed * dt;
				}
				return m_ownerPos + Quaternion.AngleAxis(m_roundAngle, Vector3.up) * (Vector3.right * _TrajectoryCircleRadius);
			}case State.RoundOwner: {
				if (m_state == State.RoundOwner) {
					m_roundAngle += m_circleAngleSpeed * dt;
				}
				return m_ownerPos + Quaternion.AngleAxis(m_roundAngle, Vector3.up) * (Vector3.right * _TrajectoryCircleRadius);
			}case State.Target: {
				return m_target.GetPosition();
			}case State.FromTarget: {
				// FromTarget keeps flying along the heading captured in SetNextState.
				return transform.position + m_directionDir * (_Speed * dt);
			}default: {
				return transform.position;
			}}
		}

		//--------------------------------------------------------
		void Move(float dt) {
			Vector3 dstPos	= Move(dt, m_state);
			// While a next state is pending, the destination is lerped from the current state's
			// point to the next state's point by elapsed transition time. Once that time reaches
			// the duration, the next state becomes current.
			if (m_nextState != State.None) {
				Vector3 p2	= Move(dt, m_nextState);
				m_transitionTime += dt;
				if (m_transitionTime < m_transitionDuration) {
					dstPos	= Vector3.Lerp(dstPos, p2, m_transitionTime / m_transitionDuration);
				} else {
					dstPos	= p2;
					m_state	= m_nextState;
					m_nextState = State.None;
				}
			} else {
				switch (m_state) {
				case State.FromTarget: {
					// The retreat ends once the target is gone or is more than 1.5 circle radii
					// away, and the ghost then blends back into circling.
					if (!m_target || Vector3.Distance(m_target.GetPosition(), transform.position) > _TrajectoryCircleRadius * 1.5f) {
						SetNextState(State.RoundOwnerTarget);
					}
					break;
				}}
			}
			// The destination is only a steering goal. The heading turns toward it by at most
			// _RotationSpeed degrees per second, and the ghost always advances _Speed * dt along
			// its heading, so it arcs rather than snapping.
			Vector3 dir					= Helpers.GetDir3(transform.position, dstPos);
			transform.forward			= Vector3.RotateTowards(transform.forward, dir, _RotationSpeed * Mathf.Deg2Rad * dt, 0.0f);
			Vector3 posToDir			= transform.position + transform.forward * (_Speed * dt);
			float height				= _FlyHeight;
			if (m_state == State.Target || m_state == State.FromTarget) {
				float dist				= Helpers.GetDist2(transform.position, m_target.GetPosition());
				if (dist < _FlyToAttackHeightDistance) {
					// Within distance D = _FlyToAttackHeightDistance of the target, the height
					// eases from _FlyHeight to the attack height. t equals cos(dist / D * pi/2),
					// so it is 0 at the edge and 1 on the target. With D = 4 and dist = 2, t is
					// about 0.71.
					float t				= Mathf.Cos((1.0f-(_FlyToAttackHeightDistance - dist) / _FlyToAttackHeightDistance) * (0.5f*Mathf.PI));
					height				= Mathf.Lerp(_FlyHeight, m_attackHeight, t);
				}
			}
			posToDir.y					= height;
			transform.position			= posToDir;
			SendNetMessage("pos", new Position(transform.position));
		}

		//--------------------------------------------------------
		void SetNextState(State state) {
			// Requesting the current state is ignored and leaves any pending blend untouched.
			if (m_state == state) {
				return;
			}
			m_nextState					= state;
			m_transitionDuration		= _TrajectoryTransitionDuration;
			m_transitionTime			= 0.0f;
			switch (state) {
			case State.Target: {
				// The dive's end height is sampled once, here.
				m_attackHeight			= m_target.GetTargetPosition().y;
				break;
			}case State.FromTarget: {
				// FromTarget switches at once without blending and freezes the current heading as
				// the escape direction.
				m_directionDir			= transform.forward;
				m_state					= state;
				m_nextState				= State.None;
				break;
			}}
		}

		//--------------------------------------------------------
		protected override void OnTriggerEnter(Collider c) {
			base.OnTriggerEnter(c);
			// Only solid colliders count, and only once initialized with a target chosen; the base
			// handler above has already run either way.
			if (c.isTrigger || !initialized || !m_target) {
				return;
			}
			SceneTarget lo				= c.GetSceneTarget();
			if (!lo || lo != m_target) {
				return;
			}
			// Touching the chosen target restarts the attack timer and turns a dive into a
			// retreat.
			m_timeSinceLastAttack		= 0.0f;
			if (m_state == State.Target) {
				SetNextState(State.FromTarget);
			}
        }

		//--------------------------------------------------------
		protected override void Update() {
			base.Update();
			float dt					= GameTime.gameDeltaTime;
			if (!initialized) {
				// Uninitialized copies just follow the last networked position.
				transform.position		= Vector3.Lerp(transform.position, m_netDesiredPos, dt * _Speed);
				return;
			}
			// When time runs out, the owner disappears or the owner's scene target is no longer
			// alive, Finish runs once. The ghost keeps moving until its scheduled destruction.
			if (time >= duration || !m_owner || (m_owner.sceneTarget && !m_owner.sceneTarget.alive)) {
				if (!m_waitForDestroy) {
					Finish();
				}
				Move(dt);
				return;
			}
			if (m_owner) {
				m_ownerPos			= m_owner.transform.position;
			}
			m_timeSinceLastAttack	+= dt;
			if (m_target) {
				// Outside a dive, a target farther than _TargetDetectionRadius from the owner is
				// dropped. Otherwise another dive starts whenever the attack interval has passed.
				if (m_state != State.Target && Vector3.Distance(m_ownerPos, m_target.GetPosition()) > _TargetDetectionRadius) {
					m_target			= null;
				} else if (m_state != State.Target && m_timeSinceLastAttack >= _AttackInterval) {
					SetNextState(State.Target);
				}
			}
			if (!m_target) {
				// With no target the ghost is forced straight back to circling, cancelling any
				// blend.
				m_state					= State.RoundOwner;
				m_nextState				= State.None;
				if (m_timeSinceLastAttack >= _AttackInterval) {
					// The search is centred on the owner and reuses the 16-slot buffer, so at most
					// 16 colliders are considered.
					int count			= Physics.OverlapSphereNonAlloc(m_ownerPos, _TargetDetectionRadius,
							m_colliders, Layers.enemyMask, QueryTriggerInteraction.Ignore);
					float minDist		= float.MaxValue;
					for (int i=0; i<count; i++) {
						SceneTarget lo	= m_colliders[i].GetSceneTarget();
						if (!lo) {
							continue;
						}
						float dist		= GetDistToTarget(lo);
						// Keeps the candidate nearest the owner; colliders without a scene target
						// are skipped.
						if (!m_target || dist < minDist) {
							m_target	= lo;
							minDist		= dist;
						}
					}
					if (m_target) {
						SetNextState(State.Target);
					}
				}
			}
			Move(dt);
		}

		//--------------------------------------------------------
		void Finish() {
			// Guarded so the finish actions run once, even if both the timeout and a "finish"
			// message arrive.
			if (m_waitForDestroy) {
				return;
			}
			_FinishActions.Invoke();
			m_waitForDestroy		= true;
			// Uninitialized copies stop after the actions. The initialized instance also tells
			// peers and heads back to circling the owner.
			if (!initialized) {
				return;
			}
			SendNetMessage("finish", null);
			if (m_state != State.RoundOwner) {
				SetNextState(State.RoundOwner);
			}
		}

		//--------------------------------------------------------
		float GetDistToTarget(SceneTarget target) {
			return Vector3.Distance(target.GetPosition(), m_ownerPos);
		}
    }
}
