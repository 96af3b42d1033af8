/*
 * Damage trap that, on the master client, alternates between Up and Down. While Up, it hits living
 * targets inside a detector trigger, then lowers after one enemy attack interval. Random and
 * Synchro modes cycle on their own, with Random starting from a random state time. Trigger mode
 * raises the trap when its second trigger is entered. Event and Manual modes rely on incoming on
 * or off custom events, which SwitchTrapOn sends in Manual mode. SetState applies a change and
 * broadcasts it; received on or off events apply it through DoSetState without sending again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using pellavel;
using pellavel.math;
using pellavel.unity;
using rpg.game;
using rpg.gameitem;

namespace rpg.gameobject
{
	public class Trap : GameItemObject
	{
		public enum Mode
		{
			Random,
			Synchro,
			Trigger,
			Event,
			Manual,
		}

		enum State
		{
			Up,
			Down,
		}

		class Target
		{
			public string loid;
			public SceneTarget target;
			public float time;
			public bool inTrigger;
		}

		/// <summary>
		/// Custom event names that switch the trap up or down when received.
		/// </summary>
		public const string ON_EVENT = "trap_on";
		public const string OFF_EVENT = "trap_off";
		[SerializeField] private DamageType _DamageType = DamageType.HitNotBlockable;
		[SerializeField] private Mode _Mode;
		[SerializeField] private TriggerActions _TargetDetector;
		[SerializeField] private TriggerActions _Trigger;
		[SerializeField] private UnityEngine.Events.UnityEvent _On;
		[SerializeField] private UnityEngine.Events.UnityEvent _Off;

		Enemy m_enemy;
		List<Target> m_targets = new List<Target>(8);
		float m_stateTime;
		/// <summary>
		/// The trap starts lowered.
		/// </summary>
		State m_state = State.Down;

		protected override void Init()
		{
			base.Init();
			m_enemy = gameItem.asEnemy;
			m_state = State.Down;
			if (_Mode == Mode.Random)
				m_stateTime = pellavel.math.Random.Default.Next(m_enemy.attackInterval);
			if (App.isMaster)
			{
				_TargetDetector.onEnterActions += OnTargetEnter;
				_TargetDetector.onExitActions += OnTargetExit;
				if (_Mode == Mode.Trigger)
					_Trigger.onEnterActions += _OnTriggerEnter;
			}
		}

		public bool IsInTrap(string loid)
		{
			var t = GetTarget(loid);
			return t != null && t.inTrigger;
		}

		public void SwitchTrapOn()
		{
			// Outside Manual mode this call does nothing.
			if (_Mode == Mode.Manual)
				QHEvents.SendA2A_CustomEvent(loid, new QHEvents.CustomEventParams() { eventName = ON_EVENT });
		}

		void OnTargetEnter(Collider c)
		{
			if (!initialized || !App.isMaster)
				return;
			
			var t = GameHelpers.GetSceneTarget(c);
			if (!t || !t.alive)
				return;

			// A new target starts at a full interval, so it is hit on the next Up frame.
			var target = GetTarget(t.loid);
			if (target != null)
				target.inTrigger = true;
			else
				m_targets.Add(new Target() { loid = t.loid, target = t, time = m_enemy.attackInterval, inTrigger = true });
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

		void _OnTriggerEnter(Collider c)
		{
			// Any collider entering the second trigger raises the trap.
			SetState(State.Up);
		}

		void Update()
		{
			if (!initialized || !App.isMaster)
				return;
		
			UpdateTargets();

			var dt = GameTime.gameDeltaTime;
			m_stateTime += dt;
			switch (_Mode)
			{
				case Mode.Random:
				case Mode.Synchro:
					{
						switch(m_state)
						{
							case State.Up:
								{
									// Example: with an interval of 2, the trap stays Up for 2 s
									// dealing hits, then Down for 2 s, and repeats.
									if (m_stateTime < m_enemy.attackInterval)
										ProcessTargets(dt);
									else
										SetState(State.Down);
									break;
								}
							case State.Down:
								{
									if (m_stateTime >= m_enemy.attackInterval)
										SetState(State.Up);
									break;
								}
						}
						break;
					}
				case Mode.Trigger:
				case Mode.Event:
				case Mode.Manual:
					{
						// These modes stay Down until an event or trigger raises them, then lower
						// after one interval.
						if (m_state == State.Up)
						{
							if (m_stateTime < m_enemy.attackInterval)
								ProcessTargets(dt);
							else
								SetState(State.Down);
						}
						break;
					}
			}
		}

		void SetState(State state)
		{
			DoSetState(state);
			QHEvents.SendM2O_CustomEvent(loid, new QHEvents.CustomEventParams() { eventName = state == State.Up ? ON_EVENT : OFF_EVENT });
		}

		void DoSetState(State state)
		{
			// Setting the current state again does nothing, so echoed or repeated events do not
			// re-run _On or _Off or reset the timer.
			if (state == m_state)
				return;
			
			switch (state)
			{
				case State.Up:
					// Every target's time is set to a full interval, so each one inside is hit on
					// the first frame of the new Up phase.
					SetTargetTime(m_enemy.attackInterval);
					_On.Invoke();
					break;
				case State.Down:
					_Off.Invoke();
					break;
			}
			m_stateTime = 0f;
			m_state = state;
		}

		protected override void OnGameEvent(IEvent e)
		{
			switch (e.eventType)
			{
				case QHEventType.A2A_CustomEvent:
				case QHEventType.M2A_CustomEvent:
				case QHEventType.M2O_CustomEvent:
					{
						var p = e.As<QHEvents.CustomEventParams>();
						if (p != null)
						{
							switch (p.eventName)
							{
								case ON_EVENT:
									DoSetState(State.Up);
									// Returning skips base handling for on and off events; other
									// event names fall through to base.
									return;
								case OFF_EVENT:
									DoSetState(State.Down);
									return;
							}
						}
						break;
					}
			}
			base.OnGameEvent(e);
		}

		void ProcessTargets(float dt)
		{
			foreach (var t in m_targets)
			{
				t.time += dt;
				// A hit needs the target to be inside and its time to have reached the interval.
				if (t.inTrigger && t.time >= m_enemy.attackInterval)
				{
					// Knockback points from the trap toward the target, scaled by the enemy's
					// pushBack.
					var kb = new Position(Helpers.GetDir3(transform.position, t.target.GetPosition()) * m_enemy.pushBack);
					QHEvents.SendA2A_Hit(loid, new QHEvents.HitParams() { 
						target = t.target.loid,
						damage = m_enemy.damage,
						pushBackImpulse = kb,
						damageType = _DamageType
					});
					// Setting the time to float.MinValue keeps it far below the interval, so a
					// target is hit at most once per Up phase until SetTargetTime resets it.
					t.time = float.MinValue;
				}
			}
		}

		void UpdateTargets()
		{
			for (int i = m_targets.Count - 1; i >= 0; --i)
			{
				// Iterates backwards so that removing an entry does not skip the next index.
				if (!m_targets[i].target.alive)
					pellavel.utils.Array.UnstableRemoveAt(m_targets, i);
			}
		}

		void SetTargetTime(float time)
		{
			m_targets.ForEach((Target t) =>
			{
				t.time = time;
			});
		}

		Target GetTarget(string loid)
		{
			return m_targets.FirstOrDefault(t => t.loid == loid);
		}
	}
}
