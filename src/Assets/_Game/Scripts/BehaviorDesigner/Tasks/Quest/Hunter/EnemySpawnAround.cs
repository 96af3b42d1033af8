/*
 * Spawns a random number of enemies, each type drawn at random from a configured ID list. They are
 * spaced evenly on a circle of the given radius around a shared position, starting at a random
 * angle. Each spot is snapped to the enemy-walkable, non-light navmesh within 0.1 units, and spots
 * that miss are skipped. Each spawned enemy gets the group ID, is announced, and gets the spawn
 * effect if one is set. The task succeeds whenever the ID list is not empty.
 */
using UnityEngine;
using pellavel;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.location;
using rpg.gameobject;
using pellavel.math;
using rpg.game;
using rpg.gameitem;
using pellavel.behaviordesigner;
using pellavel.utils;

namespace rpg.bd {
  [TaskCategory("Quest Hunter")]
  public class EnemySpawnAround : Action {
    
    [SharedRequired]
    [SerializeField]
    SharedVector3 _SpawnPosition;

    [SerializeField]
    SharedInt     _SpawnMinAmount;

    [SerializeField]
    SharedInt     _SpawnMaxAmount;

    [SerializeField]
    SharedFloat   _SpawnRadius;

    [SerializeField]
    SharedStringList  _SpawnEnemyIDs;

    [SerializeField]
    SharedString  _SpawnedEnemyGroupID;

    [SerializeField]
    SharedString  _SpawnEffect;

    string[]      m_enemyIDs;

    bool          m_initialized;
    
    public override void OnStart() {
      if(!m_initialized) {
        // Null IDs are dropped and the result is cached on the first start only, so later list
        // changes have no effect.
        m_enemyIDs = pellavel.utils.Array.GetNonNull(_SpawnEnemyIDs.Value.ToArray());
        m_initialized = true;
      }
    }

    public override TaskStatus  OnUpdate () {
      if(m_enemyIDs.Length == 0) {
        return TaskStatus.Failure;
      }

      var p = _SpawnPosition.Value;
      var amount = pellavel.math.Random.Default.Next(_SpawnMinAmount.Value, _SpawnMaxAmount.Value);
      var da = pellavel.math.Random.Default.nextAngleDegree;
      for(int i = 0; i < amount; i++) {
        UnityEngine.AI.NavMeshHit hit;
        // The angle step uses integer division. With amount 7 it is 360/7 = 51 degrees, so the
        // spots sit at da, da+51, up to da+306.
        if(UnityEngine.AI.NavMesh.SamplePosition(p + Quaternion.AngleAxis(da + (360 / amount) * i, Vector3.up) * (Vector3.left * _SpawnRadius.Value), out hit, 0.1f, NavMeshAreas.enemyWalkableMaskNoLight)) {
          var eidx = pellavel.math.Random.Default.Next(m_enemyIDs.Length);
          var e = GameItemManager.CreateGameItem<rpg.gameitem.Enemy>(m_enemyIDs[eidx]);
          // A failed item creation stops spawning, but the task still reports success.
          if(!e) {
            break;
          }
          var o = App.game.GetCurrentLocation().AddRuntimeObject(e, new Transformation(hit.position, Quaternion.identity), null, null);
          if(o != null) {
            o.behavior.asEnemy.enemyGroupID = _SpawnedEnemyGroupID.Value;
            QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams() {
              loid = o.loid,
              itemID = e.itemID,
                position = o.transform.position
            });

            if(!_SpawnEffect.IsNone) {
              NetObject.Create<MonoBehaviour>(_SpawnEffect.Value, hit.position, Quaternion.identity);

            }
          }
        }
      }

      return TaskStatus.Success;
    }
  }
}
