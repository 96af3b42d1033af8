/*
 * Switches a ranged fire attack's visuals, damage and sound on and off. On start it binds the fire
 * particles and a fire damage trigger, which it leaves disabled, and records the light's intensity
 * as the on level. On the master, each update turns the attack on only while the shared state is
 * RangedAttack and the attack state is Attack. Turning it on or off toggles particles, damage, a
 * light fade and a looping sound, and in co-op sends "rangedOn" or "rangedOff". Other instances
 * subscribe to those events and apply the same switch. Every instance updates the light.
 */
using UnityEngine;
using pellavel;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.gameobject;
using pellavel.unity;
using rpg.game;
using pellavel.math;

namespace rpg.bd {
  [TaskCategory("Quest Hunter")]
  public class EnemyRobot : Action {

    [SharedRequired]
    [SerializeField]
    SharedGameObject  _Fire;

    [SerializeField]
    SharedEnemySound  _FireSound;

    [SerializeField]
    SharedGameObject  _Light;

    [SharedRequired]
    [SerializeField]
    SharedEnemyState _State;

    [SharedRequired]
    [SerializeField]
    SharedEnemyAttackState _AttackState;

    Enemy_BD          m_enemy;

    EnemySounds       m_sounds;

    bool              m_onRangeAttack;

    ParticleSystem    m_particles;

    AutoDamageRepeatTrigger     m_trigger;

    LerpFloat         m_lightIntensity = new LerpFloat();

    SimpleLight       m_light;

    float             m_initialLightIntensity;

    bool              m_registered;

    public override void OnStart() {
      // Components are fetched on every start rather than in OnAwake.
      m_enemy = GetComponent<Enemy_BD>();
      m_sounds = GetComponent<EnemySounds>();

      if(_Fire.Value) {
        m_particles = _Fire.Value.GetComponent<ParticleSystem>();
        var e = GetComponent<Enemy_BD>();
        m_trigger = _Fire.Value.GetComponent<AutoDamageRepeatTrigger>();
        if(m_trigger && e) {
          // The trigger uses the enemy's loid and damage as fire damage and stays disabled until
          // the attack turns on.
          m_trigger.Init(e.loid, e.enemy.damage, DamageType.Fire, 0, 0);
          m_trigger.SetEnabled(false);
        }
      }

      if(_Light.Value) {
        m_light = _Light.Value.GetComponent<SimpleLight>();
        if(m_light) {
          m_initialLightIntensity = m_light.intensity;
          m_lightIntensity.SetTo(m_initialLightIntensity, 0.0f);
        }
      }

      // Only non-master instances subscribe, since the master decides the state itself in
      // OnUpdate. The handler gets the task as me instead of capturing this.
      if(!m_registered && !App.isMaster) {
        m_registered = true;
        GameEvents.SubscribeForReceiver(m_enemy.loid, this, (EnemyRobot me, IEvent e) => {
          if(e.eventType != QHEventType.M2A_CustomEvent) {
            return;
          }
            
          var p = e.As<QHEvents.CustomEventParams>();
          if(p == null) {
            return;
          }
            
          switch(p.eventName) {
            case "rangedOn":
              me.SetRangeAttackState(true);
              break;

            case "rangedOff":
              me.SetRangeAttackState(false);
              break;
          }
        });
      }
    }

    public override void OnBehaviorComplete() {
      if(m_registered) {
        GameEvents.UnsubscribeReceiver(m_enemy.loid, this);
        m_registered = false;
      }
      base.OnBehaviorComplete();
    }

    public override TaskStatus  OnUpdate() {
      if(m_light) {
        m_lightIntensity.Update(GameTime.gameDeltaTime);
        m_light.intensity = m_lightIntensity.value;
      }

      // The light animates on every instance, but only the master decides the attack state.
      if(!App.isMaster) {
        return TaskStatus.Running;
      }

      var s = _State.Value;
      if(s == EnemyState.RangedAttack) {
        if(_AttackState.Value == EnemyAttack.State.Attack) {
          // The m_onRangeAttack checks call SetRangeAttackState only on a change, so sounds and
          // events are not re-sent every frame.
          if(!m_onRangeAttack) {
            SetRangeAttackState(true);
          }
        } else {
          if(m_onRangeAttack) {
            SetRangeAttackState(false);
          }
        }
      } else {
        if(m_onRangeAttack) {
          SetRangeAttackState(false);
        }
      }

      return TaskStatus.Running;
    }

    /// <summary>
    /// Called both from the master's update and from the non-master event handler. Only the master
    /// in co-op re-sends the event.
    /// </summary>
    void SetRangeAttackState(bool on) {
      m_onRangeAttack = on;
      if(m_particles) {
        if(on) {
          m_particles.Play();
        } else {
          m_particles.Stop();
        }
      }

      if(m_trigger) {
        m_trigger.SetEnabled(on);
      }

      m_lightIntensity.SetTo(on ? m_initialLightIntensity : 0.0f, 0.50f);

      // Turning off stops local sound and sends SoundType.None so others stop too. Turning on
      // sends the looped sound only if it started locally.
      if(!on) {
        m_sounds.Stop();
        QHEvents.SendM2O_EnemyPlaySound(m_enemy.loid, EnemySounds.SoundType.None, false);
      } else {
        if(m_sounds.PlayLooped(_FireSound.Value)) {
          QHEvents.SendM2O_EnemyPlaySound(m_enemy.loid, _FireSound.Value, true);
        }
      }

      if(App.isCoop && App.isMaster) {
        QHEvents.SendM2A_CustomEvent(m_enemy.loid, new QHEvents.CustomEventParams() {
          eventName = on ? "rangedOn" : "rangedOff"
        });
      }
    }
  }
}
