/*
 * Provides the shared runtime of a level. Init makes a root transform for runtime objects and
 * subscribes to navmesh update requests. Helpers create and bind scene objects for the current
 * location's game items, and fill level spawn points based on hero level. The navmesh is built
 * asynchronously from the NavMeshSource components that were collected. A rebake is requested
 * either by an "updateNavMeshForObject" event or by UpdateNavMeshAsync, and is started in Update.
 * Update holds the request while a main bake is still running. Subclasses may enable a second
 * navmesh built with agent settings index 1, and may override the tile size.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AI;
using pellavel;
using pellavel.math;
using pellavel.unity;

namespace rpg {

using game;
using gameobject;
using location;
using gameitem;
using Spawn = rpg.location.Spawn;

//==============================================================================
/**
 */
[ExecuteInEditMode]
public abstract class LevelBase : SceneEditorLoader
{
  #region class NMSource
  //----------------------------------------------------------------------------
  /**
   */
  private class NMSource
  {
    public NavMeshSource navMeshSource;
    public NavMeshSource.Data data;
  }
  #endregion // class NMSource

  #region class Navmesh
  //----------------------------------------------------------------------------
  /**
   */
  private class Navmesh
  {
    public NavMeshData navMesh { get; private set; }
    public NavMeshDataInstance navMeshInstance { get; private set; }
    public bool ready { get; private set; }
    public bool onBuild { get; private set; }

    private Navmesh() { }

    public static Navmesh Create()
    {
      Navmesh navmesh = new Navmesh();
      navmesh.navMesh = new NavMeshData();
      return navmesh;
    }

    //.....................................
    /** Nav mesh build. */
    //.....................................
    public IEnumerator
    BakeNavMeshAsynk(
        List<NavMeshBuildSource> sources
      , NavMeshBuildSettings buildSettings
      , Bounds bounds
      , System.Action onBaked)
    {
      // A second call while building returns at once, so concurrent builds on the same data cannot
      // start.
      if (onBuild) yield break;
      onBuild = true;

      var op = NavMeshBuilder.UpdateNavMeshDataAsync(
                  navMesh, buildSettings, sources, bounds);
      yield return op;

      onBuild = false;
      // Registers the data after the first successful build; later rebakes update the already
      // registered data, so Link does nothing then.
      Link();
      ready = true;
      if (onBaked != null)
        onBaked();
    }

    //.....................................
    /** Nav mesh link. */
    //.....................................
    public void Link()
    {
      if (!navMeshInstance.valid)
      {
        navMeshInstance = NavMesh.AddNavMeshData(navMesh);
      }
    }

    //.....................................
    /** Destroy. */
    //.....................................
    public void Destroy()
    {
      // A running async build is cancelled before the data it writes into is destroyed.
      if (onBuild)
      {
        NavMeshBuilder.Cancel(navMesh);
      }
      if (navMeshInstance.valid)
      {
        navMeshInstance.Remove();
      }
      UnityEngine.Object.Destroy(navMesh);
      navMesh = null;
    }
  }
  #endregion // class Navmesh

#region Setup in editor

  [SerializeField]
  private AnimationCurve _Spawns;

  [SerializeField]
  private bool _OverrideSpawns = false;

  [SerializeField]
  private AudioClip _OverridenGameMusic;

  [SerializeField]
  private bool _OverrideAmbientLight = false;

  [SerializeField]
  private Color _AmbientLightColor;

#endregion // Setup in editor
  
  public AudioClip overridenGameMusic { get { return _OverridenGameMusic; } }
  public TerrainAreas terrainAreas { get; private set; }
  public Transform runtimeObjectsRoot { get; private set; }
  public abstract bool ready { get; }
  public abstract Bounds mapRenderBounds { get; }
  /// <summary>
  /// Spans the map render area horizontally, centred at height 0 with a half-height of 100. This
  /// covers y from -100 to 100, whatever the render bounds' own height.
  /// </summary>
  public Bounds levelBounds
  {
    get
    {
      Bounds bounds = mapRenderBounds;

      Vector3 center = bounds.center;
      center.y = 0f;
      bounds.center = center;

      Vector3 extents = bounds.extents;
      extents.y = 100f;
      bounds.extents = extents;

      return bounds;
    }
  }

  private Navmesh m_navMesh; // An instance of teh navmesh
  private Navmesh m_customNavMesh; // An instance of the custom navmesh
  private bool m_updateNavmeshSourceTransforms = false;
  private bool m_rebakeNavmesh = false;


  private List<NMSource> m_navMeshSources = new List<NMSource>();
  public abstract bool dungeon { get; }

  //----------------------------------------------------------------------------
  /**
   */
  public virtual void
  Init()
  {
    GameObject runtimeObjectsGo = new GameObject("@LocationRuntimeObjects");
    runtimeObjectsRoot = runtimeObjectsGo.transform;

    terrainAreas = GetComponent<TerrainAreas>();
    // Registers the queue drained by Update through PopEvents.
    ClientEvents.Subscribe("level", "updateNavMeshForObject");
  }

  //----------------------------------------------------------------------------
  /**
   */
  public void InitShaders(bool dungeon, bool interior, bool storyComplete)
  {
    Shaders.SetShaderParams(dungeon, interior, storyComplete);

    // The ambient override is skipped only in a completed-story outdoor level, meaning
    // storyComplete is true and both dungeon and interior are false.
    if (_OverrideAmbientLight && ((!storyComplete) || dungeon || interior))
    {
      Shaders.SetAmbientColor(_AmbientLightColor);
    }
  }

  //----------------------------------------------------------------------------
  /**
   */
  protected virtual void
  Update()
  {
    // Any event whose payload is a GameObject marks transforms stale and asks for a rebake; other
    // payloads are ignored.
    ClientEvents.PopEvents("level", "updateNavMeshForObject",
      eventData =>
      {
        if ((eventData as GameObject) != null)
        {
          m_updateNavmeshSourceTransforms = true;
          m_rebakeNavmesh = true;
        }
      }
    );

    // Only the main navmesh's build blocks a new rebake. If it is busy, m_rebakeNavmesh stays true
    // and the rebake starts on a later frame.
    if (m_rebakeNavmesh && !onRebakeNavmesh)
    {
      DoUpdateNavMeshAsync();
      if (hasCustomNavmesh)
      {
        DoUpdateCustomNavMeshAsync();
      }
      m_rebakeNavmesh = false;
    }
  }

  //----------------------------------------------------------------------------
  /**
   */
  protected virtual void
  OnDestroy()
  {
    if (m_navMesh != null)
    {
      m_navMesh.Destroy();
      m_navMesh = null;
    }

    if (m_customNavMesh != null)
    {
      m_customNavMesh.Destroy();
      m_customNavMesh = null;
    }
  }

  //----------------------------------------------------------------------------
  /**
   */
  protected void
  InstantiateLocationGameItems()
  {
    // Scene objects for game items that already exist are recorded by LOID so they are not
    // instantiated twice. Any DropObject found in the scene is destroyed rather than kept.
    var instantiatedGIObjectLOIDs = new HashSet<string>();
    var gameItemObjects = UnityTools.GetAllObjects<GameItemObject>();
    foreach (GameItemObject giObj in gameItemObjects)
    {
      if (giObj is DropObject)
      {
        ObjectHelper.Destroy(giObj);
        continue;
      }
      instantiatedGIObjectLOIDs.Add(giObj.loid);
    }

    var locationObjects = App.game.GetCurrentLocation().GetAllLocationObjects();

    foreach (ILocationObject info in locationObjects)
    {
      if (instantiatedGIObjectLOIDs.Contains(info.loid))
        continue;

      GameItem gameItem = info.gameItem;
      GameItemObject giObj = gameItem.InstantiateGIObject(
          info.loid
        , info.transform
      );
      // A failed instantiation is logged and skipped; the item stays without a scene object.
      if (!giObj)
      {
        LOG.ErrorF(
            "unable instatiate game object. loid={0} gitype={1} btype={2}"
          , info.loid
          , gameItem.type
          , info.behaviorType
        );
      }
      else
      {
        giObj.transform.SetParent(runtimeObjectsRoot, true);
      }
    }
  }

  //----------------------------------------------------------------------------
  /**
   */
  protected void
  InitializeLocationGameItemObjects()
  {
    ILocation location = App.game.location;
    var gameItemObjects = UnityTools.GetAllObjects<GameItemObject>();
    foreach (GameItemObject giObj in gameItemObjects)
    {
      // Only objects not yet bound to a game item are handled. An object whose LOID has no game
      // item in the location is destroyed.
      if (giObj.gameItem) continue;

      GameItem gameItem = location.GetGameItem<GameItem>(giObj.loid);
      if (!gameItem)
      {
        ObjectHelper.Destroy(giObj);
        continue;
      }
      giObj.InitGameItemObject(gameItem, giObj.loid);
    }
  }

  //----------------------------------------------------------------------------
  /** \brief Creates enemies.
   */
  public void Spawn()
  {
    var spawnsList = new List<Spawn>(64);
    int totalSpawnPoints = 0; // Overall spawn points count
    int existingSpawnEnemies = 0;

    //.................................................
    // We have to find all spawn points on a map.
    //.................................................
    foreach (ILocationObject io in App.game.GetCurrentLocation()
                                       .GetAllLocationObjects())
    {
      // Only active spawn behaviors of type Level count. Occupied ones add to
      // existingSpawnEnemies, and free ones become candidates.
      if (!io.active) continue;

      if (io.behaviorType == BehaviorType.Spawn)
      {
        var spawn = io.behavior as Spawn;
        if (spawn.spawnType != rpg.location.Spawn.SpawnType.Level) continue;

        totalSpawnPoints += 1;
        if (spawn.s)
        {
          // A spawn point contains a living enemy already,
          // Lets remember how many of them
          existingSpawnEnemies += 1;
        }
        else
        {
          spawnsList.Add(spawn);
        }
      }
    }

    //.................................................
    // Check the average heroes level.
    //.................................................
    float avgHeroLvl = (float)App.game.heroes.Average(h => h.level);

    //.................................................
    // Calculate the fill percentage
    //.................................................
    float factor; // 0-1 the amount of enemies to spawn
    // The curve result is clamped to 0..1 before the multiplier, so a multiplier above 1 can push
    // the factor past 1.
    if (_OverrideSpawns)
    {
      factor = Mathf.Clamp01(_Spawns.Evaluate(avgHeroLvl));
    }
    else
    {
      factor = Mathf.Clamp01(
          GlobalParams.game.defaultSpawnCurve.Evaluate(avgHeroLvl));
    }
    factor = factor * GameHelpers.GetSpawnMultiplier(App.game);
    // Occupied points are subtracted as a fraction of all points. Example: 10 points with 2
    // occupied, curve 0.6 and multiplier 1 give 0.6 - 0.2 = 0.4. CeilToInt then gives 4 enemies.
    factor -= (float)existingSpawnEnemies / totalSpawnPoints;

    //.................................................
    // Calculate the total number of enemies to spawn
    //.................................................
    // From all prepared spawn points we only have the fraction.
    int enemiesToSpawn = Mathf.CeilToInt(factor * totalSpawnPoints);

    // A zero or negative result means enough points are already occupied, and nothing spawns.
    if (enemiesToSpawn <= 0) return;

    //.................................................
    // Spawn enemies
    //.................................................
    int spawnedEnemyLevel = Mathf.RoundToInt(avgHeroLvl);
    // Points are drawn at random without repetition, so at most spawnsList.Count enemies spawn
    // even if more were requested. Each enemy gets the rounded average hero level, for example 3.4
    // becomes 3.
    for (int i = 0; i < enemiesToSpawn && spawnsList.Count > 0; ++i)
    {
      int n = pellavel.math.Random.Default.Next(0, spawnsList.Count);
      Spawn spawn = spawnsList[n];
      spawnsList.RemoveAt(n);
      spawn.DoSpawn(spawnedEnemyLevel);
    }
  }

  //----------------------------------------------------------------------------
  /** \brief Does the nav meshes ready.
   */
  protected bool
  navmeshReady
  {
    get
    {
      return m_navMesh != null && m_navMesh.ready;
    }
  }

  //----------------------------------------------------------------------------
  /** \brief Does nav mesh build in progress.
   */
  protected bool
  onRebakeNavmesh
  {
    get
    {
      return m_navMesh != null && m_navMesh.onBuild;
    }
  }

#region Nav mesh build
  //----------------------------------------------------------------------------
  /* */
  public void
  UpdateNavMeshSorceTransforms()
  {
    // Destroyed sources fail the Unity object test and are skipped instead of throwing.
    foreach (var nmSource in m_navMeshSources)
    {
      if (nmSource.navMeshSource)
      {
        nmSource.navMeshSource.UpdateTransform(nmSource.data);
      }
    }
  }

  //----------------------------------------------------------------------------
  /**
   */
  public void UpdateNavMeshAsync()
  {
    // Only sets the request; Update starts the bake once no main bake is running.
    m_rebakeNavmesh = true;
  }

  //--------------------------------------------------------------------------
  /** \brief Find all NavMeshSource instances on the scene.
   */
  protected void
  CollectNavMeshSources()
  {
    // The list is cleared first, so an unloaded or invalid location scene leaves no sources.
    m_navMeshSources.Clear();

    Scene scene = SceneManager.GetSceneByName(App.game.currentLocationID);
    if (!scene.IsValid() || !scene.isLoaded) return;

    var sources = UnityTools.GetAllObjects<NavMeshSource>();
    AddNavmeshSources(sources);
  }

  public bool
  AddNavmeshSources(NavMeshSource[] sources)
  {
    bool result = false;
    if (sources == null)
      return result;

    // The buffer is reused and cleared for each source. Each entry a source produces becomes its
    // own NMSource, and the method returns true if at least one was added.
    var data = new List<NavMeshSource.Data>();
    data.Capacity = 4; // Probably we will not need more space.
    foreach (NavMeshSource source in sources)
    {
      data.Clear();
      if (source.CreateNavMeshBuildSource(data))
      {
        for (int i = 0; i < data.Count; ++i)
        {
          var nmSource = new NMSource();
          nmSource.navMeshSource = source;
          nmSource.data = data[i];
          m_navMeshSources.Add(nmSource);
          result = true;
        }
      }
    }
    return result;
  }

  //----------------------------------------------------------------------------
  /**
   */
  private void
  DoUpdateNavMeshAsync(System.Action onUpdated = null)
  {
    // Settings index 0 is the main agent type; DoUpdateCustomNavMeshAsync uses index 1.
    NavMeshBuildSettings buildSettings = GetBuildSettings(0);

    if (m_navMesh == null)
    {
      m_navMesh = Navmesh.Create();
    }
    StartCoroutine(BakeNavMeshAsynk(m_navMesh, buildSettings, onUpdated));
  }

  protected void DoUpdateCustomNavMeshAsync(System.Action onUpdated = null)
  {
    NavMeshBuildSettings buildSettings = GetBuildSettings(1);

    if (m_customNavMesh == null)
    {
      m_customNavMesh = Navmesh.Create();
    }
    StartCoroutine(BakeNavMeshAsynk(m_customNavMesh, buildSettings, onUpdated));
  }

  //----------------------------------------------------------------------------
  /** Nav mesh build. */
  private IEnumerator
  BakeNavMeshAsynk(
      Navmesh navMesh
    , NavMeshBuildSettings buildSettings
    , System.Action onBaked)
  {
    // The sources are not gathered again while this navmesh is already building.
    if (navMesh.onBuild) yield break;

    List<NavMeshBuildSource> sources = PrepareForNavMeshBaking();
    Bounds bounds = levelBounds;

    yield return navMesh.BakeNavMeshAsynk(sources, buildSettings, bounds, onBaked);
  }

  //----------------------------------------------------------------------------
  /**
   */
  protected List<NavMeshBuildSource>
  PrepareForNavMeshBaking()
  {
    // Transforms are refreshed at most once per request, right before the sources are gathered for
    // the bake.
    if (m_updateNavmeshSourceTransforms)
    {
      UpdateNavMeshSorceTransforms();
      m_updateNavmeshSourceTransforms = false;
    }

    List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>();
    GetNavMeshBuildSources(sources);
    return sources;
  }

  //--------------------------------------------------------------------------
  /**
   */
  private void
  GetNavMeshBuildSources(List<NavMeshBuildSource> sources)
  {
    sources.Capacity = m_navMeshSources.Count;

    foreach (NMSource nmSource in m_navMeshSources)
    {
      // Sources whose object is destroyed or inactive in the hierarchy are left out of this bake
      // but stay in m_navMeshSources for later bakes.
      if (nmSource.navMeshSource != null
          && nmSource.navMeshSource.gameObject.activeInHierarchy)
      {
        sources.Add(nmSource.data.buildSource);
      }
    }
  }

  //.............................................................................
  /* */
  private NavMeshBuildSettings
  GetBuildSettings(int buildSettingsIndex)
  {
    NavMeshBuildSettings buildSettings = NavMesh.GetSettingsByIndex(buildSettingsIndex);

    buildSettings.overrideTileSize = true;
    // A positive override from the subclass wins; otherwise the global tile size is used.
    buildSettings.tileSize = navMeshTileSizeOverride > 0 ? navMeshTileSizeOverride : GlobalParams.game.navMeshTileSize;
    buildSettings.overrideVoxelSize = true;
    // Voxel size scales with the agent radius. Example: a factor of 0.3 with radius 0.5 gives
    // 0.15.
    buildSettings.voxelSize = GlobalParams.game.navMeshVoxelSize * buildSettings.agentRadius;
    return buildSettings;
  }

#endregion // Nav mesh build
  /// <summary>
  /// Defaults for subclasses: no second navmesh, and tile size 0 means use the global value.
  /// </summary>
  protected virtual bool hasCustomNavmesh { get { return false; } }
  protected virtual int navMeshTileSizeOverride { get { return 0; } }
} // LevelBase

} // rpg
