/*
 * A conditional that makes the enemy cast a poison damage trigger each time it loses a set amount
 * of health, and lay an egg item at a fixed point on a timer. From None it tries poison first and
 * then an egg, starts a cast animation and moves to OnSummon or OnEgg. It stays Running until the
 * animator leaves that cast state, then succeeds. The poison trigger is spawned on an update where
 * the poison flag is set: once on entering OnSummon, and again for each "onPoison" animation
 * event. The same event listener plays the cast sound.
 */
using UnityEngine;
using pellavel;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.gameobject;
using pellavel.unity;
using rpg.game;
using rpg.location;
using rpg.gameitem;
using HP = rpg.gameitem.HP;

namespace rpg.bd {
  [TaskCategory("Quest Hunter")]
  public class EnemyNoseMotherPoison : Conditional {

    [SerializeField]
    SharedInt   _PoisonEveryHealth;

    [SerializeField]
    SharedString _PoisonEffect;

    [SerializeField]
    SharedString  _EggID;

    [SerializeField]
    SharedTransform _EggPoint;

    [SerializeField]
    SharedFloat   _EggInterval;

    [SharedRequired]
    [SerializeField]
    SharedEnemyState _State;

    rpg.location.Enemy m_enemy;

    Enemy_BD          m_enemyObject;

    /// <summary>
    /// Health baseline of the last poison. Each time poison fires it is lowered to a multiple of
    /// the step.
    /// </summary>
    float           m_lastPoisonedHealth;

    float           m_poisonHealtStep;

    bool            m_poison;

    double          m_lastEggTime;

    State           m_state;

    /// <summary>
    /// Guards the one-time event registration, which OnBehaviorComplete undoes.
    /// </summary>
    bool            m_registered;

    Animator        m_animator;

    EnemySounds     m_sounds;

    public override void OnAwake() {
      m_enemyObject = GetComponent<Enemy_BD>();
      m_sounds = GetComponent<EnemySounds>();
      m_animator = GetComponent<Animator>();
      m_enemy = m_enemyObject.locationObject.behavior.asEnemy;
      // Seeding with current health means the first poison needs more than a full step of damage.
      m_lastPoisonedHealth = m_enemy.health;
    }
    
    public override void OnStart() {
      if(!m_registered) {
        m_registered = true;

        Owner.RegisterEvent<string>("onAnimationEvent", OnAnimationEvent);

        m_poisonHealtStep = _PoisonEveryHealth.Value;
        // The egg timer starts at the first start, so the first egg can come only after one full
        // interval.
        m_lastEggTime = GameTime.gameTime;
      }
    }

    public override void OnBehaviorComplete() {
      if(m_registered) {
        m_registered = false;
        this.Owner.UnregisterEvent<string>("onAnimationEvent", OnAnimationEvent);
      }
      base.OnBehaviorComplete();
    }

    public override TaskStatus  OnUpdate() {
      if(!m_enemy.alive) {
        return TaskStatus.Failure;
      }

      switch(m_state) {
        case State.None:
          // Only None, Idle or Melee let this run. Under Melee, poison is allowed but eggs are
          // not.
          if(_State.Value != EnemyState.None && _State.Value != EnemyState.Idle && _State.Value != EnemyState.Melee) {
            return TaskStatus.Failure;
          }

          if(m_lastPoisonedHealth - m_enemy.health > m_poisonHealtStep) {
            // Example with step 100, baseline 1000 and health 850: the loss of 150 is over 100, so
            // the baseline becomes 850 - 50 = 800, and the next poison needs health below 700.
            m_lastPoisonedHealth = m_enemy.health - (m_enemy.health % m_poisonHealtStep);
            AnimatorState.SetState(m_animator, EnemyAnimationNames.CastHash);
            m_poison = true;
            m_state = State.OnSummon;
          } else {
            if(_State.Value == EnemyState.Melee) {
              return TaskStatus.Failure;
            }
            var t = GameTime.gameTime;
            if(t - m_lastEggTime > _EggInterval.Value) {
              m_lastEggTime = t;
              // No new egg is made if an item with the egg ID already lies within 0.3 units of the
              // egg point on the hp layer.
              var cs = Physics.OverlapSphere(_EggPoint.Value.transform.position, 0.30f, Layers.ToMask(Layers.hp), QueryTriggerInteraction.Collide);
              bool has = false;
              foreach(var c in cs) {
                var go = c.GetComponentInParent<GameItemObject>();
                if(go && go.gameItem.itemID == _EggID.Value) {
                  has = true;
                  break;
                }
              }
              // The timer was already reset above, so an egg that is still there delays the next
              // attempt by a full interval.
              if(!has) {
                var egg = GameItemManager.CreateGameItem<HP>(_EggID.Value);
                if(egg) {
                  var o = App.game.GetCurrentLocation().AddRuntimeObject(egg, new Transformation(_EggPoint.Value.transform), null, null);
                  if(o != null) {
                    QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams() {
                      loid = o.loid,
                      itemID = egg.itemID,
                      position = o.transform.position
                    });
                    // Only an egg that was added starts Cast2 and the OnEgg wait. Otherwise the
                    // state stays None and the task reports Running.
                    AnimatorState.SetState(m_animator, EnemyAnimationNames.Cast2Hash);
                    m_state = State.OnEgg;
                  }
                }
              }
            } else {
              // The conditional fails until the interval has passed, which lets other branches
              // run.
              return TaskStatus.Failure;
            }
          }
          break;

        case State.OnSummon:
          if(m_poison) {
            // The flag is cleared before the trigger is created, so the following OnSummon updates
            // do not create another one.
            m_poison = false;
            var t = AutoDamageRepeatTrigger.Create(_PoisonEffect.Value, transform.position, Quaternion.identity);
            if(t) {
              t.Init(m_enemyObject.loid, 10.0f, DamageType.PoisonOnlyHero, t.GetComponent<AutoEffect>().destroyDelay - 1.0f, 0.0f);
            }
          }

          // The cast counts as finished once the animator's current state hash is no longer the
          // cast hash.
          if(AnimatorState.GetStateHash(m_animator) != EnemyAnimationNames.CastHash) {
            m_state = State.None;
            return TaskStatus.Success;
          }
          break;

        case State.OnEgg:
          if(AnimatorState.GetStateHash(m_animator) != EnemyAnimationNames.Cast2Hash) {
            m_state = State.None;
            return TaskStatus.Success;
          }
          break;
      }

      return TaskStatus.Running;
    }

    void OnAnimationEvent(string eventName) {
      switch(eventName) {
        case "onPoison":
          // The flag is only taken during OnSummon, so a late event cannot spawn poison outside
          // the cast.
          if(m_state == State.OnSummon) {
            m_poison = true;
          }
          break;

        case "onCastSound":
          // The sound event is sent only when the sound actually played locally.
          if(m_sounds.Play(EnemySounds.SoundType.Cast)) {
            QHEvents.SendM2O_EnemyPlaySound(m_enemyObject.loid, EnemySounds.SoundType.Cast, false);
          }
          break;
      }
    }

    enum State {
      None,

      OnSummon,

      OnEgg
    }
  }
}
