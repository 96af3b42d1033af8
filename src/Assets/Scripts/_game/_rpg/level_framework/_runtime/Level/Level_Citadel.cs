/*
 * Runs a day/night survival mode on top of the level base. Init loads one spawn description per
 * scene spawn point, from "Survivals/" plus the point's spawn name. It then starts a state machine
 * in Day, which alternates with Night. Each Night, every point takes the wave matching the number
 * of nights already finished and spawns enemies, up to a global cap. Newly added enemies are
 * caught through the game-item-added event and queued. Update then aims each queued enemy at the
 * first hero once that enemy has a behavior tree.
 */
using pellavel;
using pellavel.unity;
using rpg.game;
using rpg.gameobject;
using rpg.bd;
using rpg.location;
using rpg.gameitem;
using System.Collections.Generic;
using UnityEngine;

namespace rpg
{
public class Level_Citadel : Level
{
  /// <summary>
  /// Lengths of the two phases, in game-time seconds as accumulated from GameTime.gameDeltaTime.
  /// </summary>
  [System.Serializable]
  public class DayParam
  {
    public float _DayDuration = 100f;
    public float _NightDuration = 50f;
  }

  [System.Serializable]
  class Test
  {
    public int _StartDay;
    public int _StartTime;

    [System.Serializable]
    public class Wave
    {
      public int _HeroLevel = 1;
      public int _HeroHealth;
      public int _HeroDamage;
      public int _HeroArmor;
      public int _HeroBlock;
      public string _Weapon;
      public string _Hat;
      public string _Shield;

      [System.Serializable]
      public class Skill
      {
        public rpg.gameitem.Hero.SkillType _Skill;
        public int _SkillLevel;
      }

      public Skill[] _Skills;
    }

    public Wave[] _Waves;
  }

  [SerializeField]
  private DayParam _Day;

  [SerializeField]
  private SurvivalSpawn[] _SpawnPoints;
  
  [SerializeField]
  private float _ShowWinScreenDelay;

  [Header("Navmesh")]
  [SerializeField]
  private bool _BuildCustomNavmesh;

  [SerializeField]
  private int _NavMeshTileSizeOverride;

  [Header("Test")]
  [SerializeField]
  private Test _Test;
  
  /// <summary>
  /// Counts finished nights; it is incremented when Night is left and also indexes each point's
  /// waves.
  /// </summary>
  public int dayNumber { get; private set; }
  public float currentTime { get; private set; }
  public float currentDuration { get; private set; }
  public bool isDay { get { return m_stateMachine.state == State.Day; } }
  public bool isNight { get { return m_stateMachine.state == State.Night; } }

  protected override bool hasCustomNavmesh { get { return _BuildCustomNavmesh; } }
  protected override int navMeshTileSizeOverride { get { return _NavMeshTileSizeOverride; } }

  private bool m_win = false;

  /// <summary>
  /// Spawn descriptions loaded in Init, each with its position set from its scene spawn point;
  /// shared with Night_Enter and Night_Update.
  /// </summary>
  private List<Level_Halloween.SpawnPoint> m_points = new List<Level_Halloween.SpawnPoint>();
  /// <summary>
  /// LOIDs of added enemies whose objects or behavior trees may not exist yet; Update retries them
  /// every frame until both are present.
  /// </summary>
  private List<string> m_enemiesToSetup = new List<string>();
  private List<Enemy_BD> m_enemies = new List<Enemy_BD>();
  private SceneTargetWrapper m_targetWrapper;

  private StateMachine<State> m_stateMachine;
  enum State
  {
    None,
    Day,
    Night,
  }

  public override void Init()
  {
    base.Init();

    // Called before any JSON loading of spawn descriptions, which contain lists of this type.
    AotHelper.EnsureList<Level_Halloween.SpawnPoint.Wave.Spawn>();
    
    STAT.OnEventStarted("citadel");

    var reader = new DataReader<string>(
       new AssetDataReader(string.Empty)
    ,  new DataSerializer_Json());

    foreach (var spawnPoint in _SpawnPoints)
    {
      var hs = reader.Load<Level_Halloween.SpawnPoint>("Survivals/" + spawnPoint.spawn);
      // Spawn points whose description fails to load are left out of m_points and never spawn
      // anything.
      if (hs != null)
      {
        hs.position = new rpg.game.Transformation(spawnPoint.transform);
        m_points.Add(hs);
      }
    }

    m_stateMachine = new StateMachine<State>(this, State.None);
    m_stateMachine.AddTransition(State.None, State.Day);
    m_stateMachine.AddTransition(State.Day, State.Night);
    m_stateMachine.AddTransition(State.Night, State.Day);

    // Day is entered at once, so the level always starts in daytime with dayNumber 0.
    Day();

    GameEvents.SubscribeForEvent<Level_Citadel>(QHEventType.M2A_GameItemAdded
      , this, (me, e) => 
      { 
        me.OnGameItemAdded(e); 
      });
  }

  protected override void Update()
  {
    base.Update();

    if (!ready) return;

    // The hero wrapper is built lazily; until the first hero exists, enemy setup and the day/night
    // clock do not advance.
    if (m_targetWrapper == null)
    {
      var hero = GameItemObject.GetByLOID<rpg.gameobject.Hero>(App.game.firstHeroID);
      if (!hero) return;

      m_targetWrapper = new SceneTargetWrapper(hero.sceneTarget);
    }

    // The loop runs backwards so RemoveAt does not skip the next entry.
    for (int i = m_enemiesToSetup.Count - 1; i >= 0; --i)
    {
      var enemy = GameItemObject.GetByLOID<Enemy_BD>(m_enemiesToSetup[i]);
      if (enemy && enemy.behaviorTree)
      {
        m_enemiesToSetup.RemoveAt(i);
        // A 1000 radius lets the enemy detect the hero from anywhere on a typical map, so it heads
        // for the hero at once.
        enemy.SetTargetDetectorRadius(1000f);
        enemy.behaviorTree.SendEvent<object>("setTarget", m_targetWrapper);
        m_enemies.Add(enemy);
      }
    }

    float dt = GameTime.gameDeltaTime;
    m_stateMachine.ManualUpdate(dt);
  }

  //============================================================================
  private void OnGameItemAdded(IEvent e)
  {
    var p = e.As<QHEvents.GameItemAddedParams>();
    if (p == null) return;

    // An enemy is recognised either by its game item or by the item ID alone; the second test
    // covers events whose gameItem is not set.
    if (  (p.gameItem && p.gameItem.type == GameItem.Type.Enemy)
       || GameItem.GetGameItemType(p.itemID) == GameItem.Type.Enemy)
    {
      if (!m_enemiesToSetup.Contains(p.loid))
      {
        m_enemiesToSetup.Add(p.loid);
      }
    }
  }
  
  private void OnWin(bool goToMainMenu)
  {
    // Guard that makes the win screen appear only once, even if OnWin is called again during the
    // delay.
    if (m_win) return;
    m_win = true;

    Coroutiner.RunInSeconds(() =>
    {
      ClientEvents.SendEvent("show_survival_win_window", goToMainMenu);
    }, _ShowWinScreenDelay);
  }

  //.................................................................
  private void Day()
  {
    var p = new DayParams
    {
    };

    m_stateMachine.SetState(State.Day, p);
  }

  private void Day_Enter(DayParams p)
  {
    currentDuration = _Day._DayDuration;
    currentTime = 0;
  }

  private void Day_Update(float dt, DayParams p)
  {
    currentTime += dt;
    if (currentTime >= _Day._DayDuration)
    {
      Night();
    }
  }

  private void Day_Leave(DayParams p)
  {
  }

  //.................................................................
  private void Night()
  {
    var p = new NightParams
    {
    };
    m_stateMachine.SetState(State.Night, p);
  }

  /// <summary>
  /// Each point takes the wave at index dayNumber. A point with 2 waves spawns on nights 0 and 1,
  /// then has wave null and stays idle. Setting timeSinceLastSpawn to the interval makes the first
  /// spawn happen on the first night update.
  /// </summary>
  private void Night_Enter(NightParams np)
  {
    currentDuration = _Day._NightDuration;
    currentTime = 0;

    foreach (var point in m_points)
    {
      point.wave = null;
      if (point.waves.Length > dayNumber)
      {
        point.wave = point.waves[dayNumber];
        point.wave.Init();
        point.timeSinceLastSpawn = point.wave.spawnInterval;
      }
    }
  }
  
  private const int MAX_ENEMIES = 40;
  private void Night_Update(float dt, NightParams np)
  {
    currentTime += dt;
    if (currentTime >= _Day._NightDuration)
    {
      Day();
    }

    // -1 means not counted yet; the scene-wide enemy count is fetched at most once per update, and
    // only when some point is due to spawn.
    int totalEnemies = -1;
    foreach (var point in m_points)
    {
      if (point.wave == null)
        continue;

      point.timeSinceLastSpawn += dt;

      if (point.timeSinceLastSpawn >= point.wave.spawnInterval)
      {
        if (totalEnemies == -1)
        {
          totalEnemies = GameHelpers.GetTotalEnemies();
        }
        // Once over the cap, the method returns and skips all remaining points; their timers are
        // not reset, so they retry next frame.
        if (totalEnemies > MAX_ENEMIES)
          return;
        
        point.timeSinceLastSpawn = 0;
        var spawn = point.wave.spawnGenerator.GetItem();
        if (spawn != null)
        {
          for (int i = 0; i < spawn.count; i++)
          {
            var gameItem = GameItemManager.CreateGameItem(spawn.enemyID);
            if (!gameItem) continue;
            var info = App.game.GetCurrentLocation()
              .AddRuntimeObject(gameItem, point.position);
            if (info != null)
            {
              QHEvents.SendM2A_GameItemAdded(QHEvents.GameItemAddedParams
                .Create(gameItem, info.loid, info.transform.position));
              // Worked cap: if 38 enemies exist and a spawn has count 5, three are created (39,
              // 40, 41) before the break. The next due point then sees 41 and returns.
              totalEnemies++;
              if (totalEnemies > MAX_ENEMIES)
                break;
            }
          }
        }
      }
    }
  }

  private void Night_Leave(NightParams p)
  {
    dayNumber += 1;
  }

  private class DayParams
  {
  }

  /// <summary>
  /// Carries the nested State and stateTime fields; Night_Enter and Night_Update do not read them.
  /// </summary>
  private class NightParams
  {
    public enum State
    {
      Starting,
      Wave,
      WaitForKillingAll,
    }
    public State state;
    public double stateTime;
  }
} // Level_Citadel

} // rpg
