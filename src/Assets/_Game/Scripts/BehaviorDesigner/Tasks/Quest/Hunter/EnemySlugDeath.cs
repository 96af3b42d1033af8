/*
 * Replaces the dying enemy with two enemies of the configured ID, placed at random offsets within
 * the enemy's radius. Each one is announced and given the current target. It then plays the death
 * sound, reports the death, sends "onDeathDestroy" to the tree and destroys the object. If the
 * enemy is frozen or any spawn fails, it fails without dying; enemies already spawned before the
 * failure remain.
 */
using UnityEngine;
using pellavel;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.gameobject;
using rpg.gameitem;
using pellavel.unity;
using rpg.game;
using rpg.location;

namespace rpg.bd {
  [TaskCategory("Quest Hunter")]
  public class EnemySlugDeath : Action {

    [SerializeField]
    SharedString  _SpawnSlugID;

    [SharedRequired]
    [SerializeField]
    SharedSceneTarget  _Target;

    Enemy_BD        m_enemy;
    BehaviorTree  m_behaviorTree;

    public override void OnAwake() {
      m_enemy = GetComponent<Enemy_BD>();
      m_behaviorTree = GetComponent<BehaviorTree>();
    }

    public override TaskStatus OnUpdate() {
      if(m_enemy.frozen) {
        return TaskStatus.Failure;
      }

      for(int i = 0; i < 2; ++i) {
        var ss = GameItemManager.CreateGameItem<rpg.gameitem.Enemy>(_SpawnSlugID.Value);
        if(!ss)
          return TaskStatus.Failure;

        // NextSym with the enemy radius offsets x and z only, so the spawn keeps the enemy's
        // height.
        var pos = transform.position + new Vector3(pellavel.math.Random.Default.NextSym(m_enemy.enemy.radius), 0.0f, pellavel.math.Random.Default.NextSym(m_enemy.enemy.radius));
        var o = App.game.GetCurrentLocation().AddRuntimeObject(ss, new Transformation(pos, Quaternion.identity), null, null);
        if(o == null)
          return TaskStatus.Failure;

        QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams() {
          loid = o.loid,
          itemID = ss.itemID,
          position = o.transform.position
        });

        // The target is passed on only when there is a scene target whose target object exists.
        if(_Target.Value != null) {
          var target = _Target.Value.target;
          if(target) {
            QHEvents.SendS2S_SetTarget(o.loid, target.loid);
          }
        }
      }
        
      Sound.PlaySoundAtPoint(GetComponent<EnemySounds>().GetSound(EnemySounds.SoundType.Death), transform.position, 0.0f, false, Sound3DRange.Default);
      QHEvents.SendS2S_DeathShown(m_enemy.loid, DamageType.Unknown);
      // The event is sent before Destroy, while the tree still exists.
      m_behaviorTree.SendEvent("onDeathDestroy");
      gameObject.Destroy();
      return TaskStatus.Success;
    }
  }
}
