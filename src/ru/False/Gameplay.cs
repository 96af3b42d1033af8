/*
 * Runs the frame loop for a loaded level. Init sets up music, local heroes, the shared hero
 * camera, lights and game event handlers. After that, each unpaused ManualUpdate runs queued game
 * actions, buffered item drops, updatables, hero input, the camera, lights and the sound listener.
 * Other code queues work through the static PerformGameAction list, which is drained at the end of
 * Init and at the start of every unpaused ManualUpdate. Touch input goes through ProcessTouch,
 * which raycasts from the hero camera and picks an enemy attack, a pick, an interaction or a
 * ground move, in that order. Dropped items are hidden first, then flown along a parabolic arc in
 * ProcessBonuses until they land and become pickable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.Events;

using Object = UnityEngine.Object;
using Random = pellavel.math.Random;
using Touch = pellavel.ui.Touch;
using Hero = rpg.gameobject.Hero;
using pellavel;
using pellavel.math;
using pellavel.ui;
using pellavel.unity;

using rpg.game;
using rpg.gameobject;
using rpg.gameitem;
using rpg.ui;
using rpg.location;





namespace rpg
{

public class Gameplay : MonoBehaviour
{
	/// <summary>
	/// Prefab instantiated once in Init for the first local hero; every local hero then shares that
	/// instance.
	/// </summary>
	[SerializeField]
	private HeroCamera _HeroCamera = null;
  /// <summary>
  /// Effect spawned where a tap or a released drag sends the hero.
  /// </summary>
  [SerializeField]
  private AutoEffect _MoveToPointEffect = null;

  [SerializeField]
  private PhysicMaterial _DropPhysicMaterial = null;

  /// <summary>
  /// While set, ManualUpdate only moves the camera, lights and local heroes, and skips actions,
  /// drops, updatables and highlighters.
  /// </summary>
  private bool m_paused;
  /// <summary>
  /// Last seen App.onUI; camera effects are refreshed only when it changes back to None.
  /// </summary>
  private OnUIType m_onUI;
  private HeroCamera m_heroCamera;
  /// <summary>
  /// Set by OnJoystick and consumed by ProcessLocalHero; while it is pending, ProcessTouch ignores
  /// newly beginning touches.
  /// </summary>
  private bool m_newJoystickValue;
  private HeroTransparentObjectsManager m_heroTransparentManager;
  private AudioClip[] m_musicClips;
  /// <summary>
  /// Written by SetOverloadBackpack and read-and-reset by GetAndClearBackpackOverload, so each
  /// value is reported once.
  /// </summary>
  private int m_backpackOverload;
  /// <summary>
  /// When set, the light manager is centred on this point instead of the camera's lights point.
  /// </summary>
  private Transform m_overrideLightsPoint;
  private LevelBase m_level;
  private Canvas m_worldCanvas;
  /// <summary>
  /// Set near the end of Init, before queued actions run, so InitWorldUI refuses to work earlier
  /// than that.
  /// </summary>
  private bool m_initialized;


  public HeroCamera heroCamera
  {
    get { return m_heroCamera; }
  }

  public SimpleLightManager lightManager
  {
    get { return m_lightManager; }
  }

  /// <summary>
  /// Static so other code can read the level's areas without a Gameplay reference; set in Init and
  /// reset in OnDestroy.
  /// </summary>
  public static TerrainAreas terrainAreas
  {
    get; private set;
  }

  //
  //	Actions
  //
  public static void PerformGameAction(Action<Gameplay> ga)
  {
    // The list is static, so actions can be queued before any Gameplay exists; they run with the
    // live instance at the end of Init or at the next unpaused ManualUpdate.
    m_gameActions.Add(ga);
  }

  /// <summary>
  /// Front buffer of a double-buffered queue; m_gameActions2 is the back buffer that
  /// ProcessGameActions swaps in.
  /// </summary>
  private static List<Action<Gameplay>> m_gameActions = new List<Action<Gameplay>>(128);


  public static void Clean()
  {
    // Discards pending actions in both buffers without running them.
    m_gameActions.Clear();
    m_gameActions2.Clear();
  }

  private void ProcessGameActions()
  {
    // Swapping first means actions queued by a running callback go into the now-empty other list
    // and run on the next call, instead of changing the list being enumerated.
    var tmp = m_gameActions;
    m_gameActions = m_gameActions2;
    m_gameActions2 = tmp;
    foreach (var ga in tmp)
    {
      ga(this);
    }
    // The drained list is cleared here and becomes the receiving list after the next swap.
    tmp.Clear();
  }

  private static List<Action<Gameplay>> m_gameActions2 = new List<Action<Gameplay>>(128);


  //
  //	Heroes
  //
  public int GetAndClearBackpackOverload()
  {
    // Reading also resets, so a second call in the same frame returns 0.
    var overload = m_backpackOverload;
    m_backpackOverload = 0;
    return overload;
  }

  /// <summary>
  /// Per-local-hero record: the hero, its transform, its input source, a target marker with a
  /// health bar, and movement and touch flags.
  /// </summary>
  class HeroData
  {
    public string heroID { get; private set; }
    public Hero hero { get; private set; }
    public Transform transform { get; private set; }
    public Transform targetSign { get; private set; }
    public ProgressBar targetHeathBar { get; private set; }
    public IInputActions input { get; private set; }


    /// <summary>
    /// Also called when an added-item event recreates a local hero's object, keeping the old input;
    /// onMove is cleared so no stale release is sent.
    /// </summary>
    public void Reset(Hero h, IInputActions input)
    {
      heroID = h.loid;
      hero = h;
      transform = h.transform;
      onMove = false;
      this.input = input;
      hero.FinishInit();
    }

    public void SetTargetSign(Transform target, ProgressBar helathBar)
    {
      targetSign = target;
      targetHeathBar = helathBar;
    }


    /// <summary>
    /// True while the move axis was non-zero, so that exactly one zero MoveTo is sent when the
    /// stick is released.
    /// </summary>
    public bool onMove;
    /// <summary>
    /// Held states of on-screen buttons; while true they replace device input for the
    /// touch-controlled hero in ProcessLocalHero.
    /// </summary>
    public bool touchAction;
    public bool touchBlock;


    /// <summary>
    /// Lets a record be tested like a Unity object: false for a null record or for a hero that is
    /// missing or destroyed.
    /// </summary>
    public static implicit operator bool(HeroData r)
    {
      return r != null && r.hero;
    }
  }

  /// <summary>
  /// Filled by Init in local hero order; index 0 owns the camera creation and save-position
  /// restore.
  /// </summary>
  private List<HeroData> m_localHeroes = new List<HeroData>(4);

  private HeroData firstHero
  {
    // Throws on an empty list, so callers need Init to have added at least one hero.
    get { return m_localHeroes[0]; }
  }

  /// <summary>
  /// First local hero whose input mode isn't ControllerOnly; null if every hero is controller-only,
  /// which turns the touch and button methods into no-ops.
  /// </summary>
  private HeroData touchControlledHero
  {
    get; set;
  }


  /// <summary>
  /// Sends the press edge immediately with changed set to true, and stores the held state so later
  /// frames keep reporting it pressed.
  /// </summary>
  public void OnAction(bool on)
  {
    if (touchControlledHero)
    {
      touchControlledHero.touchAction = on;
      touchControlledHero.hero.OnAction(on, true);
    }
  }

  /// <summary>
  /// Same pattern as OnAction, for blocking.
  /// </summary>
  public void Block(bool on)
  {
    if (touchControlledHero)
    {
      touchControlledHero.touchBlock = on;
      touchControlledHero.hero.Block(on, true);
    }
  }

  public void Dig()
  {
    if (touchControlledHero)
      touchControlledHero.hero.Dig();
  }

  /// <summary>
  /// Only local heroes are found; an unknown ID or a destroyed hero is silently ignored.
  /// </summary>
  public void UseSkill(int skillSlotIndex, string heroID)
  {
    var hd = GetHeroData(heroID);
    if (!hd)
      return;
    var skill = hd.hero.hero.GetQuickSkill(skillSlotIndex);
    hd.hero.UseSkill(skill);
  }

  /// <summary>
  /// -1 while no touch is tracked; otherwise the id of the touch steering the hero, and touches
  /// with other ids are ignored.
  /// </summary>
  private int m_currentHeroTouchID = -1;

  /// <summary>
  /// Only a beginning touch is classified against hits; a touch that triggers attack, pick or
  /// interaction resets the tracking, so its later moves are ignored until a new touch begins.
  /// </summary>
  public void ProcessTouch(Touch t)
  {
    if (!touchControlledHero)
    {
      return;
    }

    if (m_currentHeroTouchID != -1 && t.id != m_currentHeroTouchID)
      return;

    if (m_currentHeroTouchID == -1)
    {
      if (t.phase != Touch.Phase.Begin || m_newJoystickValue)
        return;

      // Check for pick first
      m_currentHeroTouchID = t.id;
      Ray ray = m_heroCamera.camera.ScreenPointToRay(t.pos);
      int layerMask = Layers.ToMask(Layers.touchRaycast, Layers._default);
      // Hits up to 100 units away on the touch-raycast and default layers, triggers included;
      // sorting by distance makes each FindIndex below choose the nearest match.
      var hits = Physics.RaycastAll(ray, 100, layerMask, QueryTriggerInteraction.Collide);
      Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

      // Attack the enemy
      int enemyIndex = Array.FindIndex(hits, (RaycastHit h) => {
        var raycastTarget = h.collider.GetComponent<TouchRaycastTarget>();
        if (!raycastTarget)
          return false;
        var gio = raycastTarget.gameItemObject;
        return gio && gio.gameItem.type == GameItem.Type.Enemy && gio.sceneTarget.alive;
      });
      if (enemyIndex != -1)
      {
        var enemy = hits[enemyIndex].collider.GetComponent<TouchRaycastTarget>().gameItemObject;
        touchControlledHero.hero.AttakTarget(enemy.sceneTarget);
        m_currentHeroTouchID = -1;
        enemy.GetComponent<Enemy_BD>().Highlight(GlobalParams.game.objectClickHighlightColor, GlobalParams.game.objectClickHighlightDuration);
        return;
      }

      // Pick item
      int pickIndex = Array.FindIndex(hits, (RaycastHit h) => {
        var raycastTarget = h.collider.GetComponent<TouchRaycastTarget>();
        if (!raycastTarget)
          return false;
        var gio = raycastTarget.gameItemObject;
        return gio && gio.sceneTarget && gio.sceneTarget.alive && gio.gameItem.type != GameItem.Type.Interactable  && !(gio.loid == App.game.firstHeroID);
      });
      if (pickIndex != -1)
      {
        var go = hits[pickIndex].collider.GetComponent<TouchRaycastTarget>().gameItemObject;
        if (go.gameItem.type == GameItem.Type.Hero)
          touchControlledHero.hero.MoveToAction(go);
        else
          touchControlledHero.hero.AttakTarget(go.sceneTarget);
        m_currentHeroTouchID = -1;
        Highlight(go, GlobalParams.game.objectClickHighlightColor, GlobalParams.game.objectClickHighlightDuration);
        return;
      }

      // Then an interaction object that is currently available; the hero walks to it and acts on
      // it.
      int interactionObjectIndex = Array.FindIndex(hits, h => {
        var raycastTarget = h.collider.GetComponent<TouchRaycastTarget>();
        if (!raycastTarget)
          return false;
        var interactionObject = raycastTarget.gameItemObject as HeroInteractionObject;
        return interactionObject && interactionObject.availableForInteraction;
      });
      if (interactionObjectIndex != -1)
      {
        var interactionObject = hits[interactionObjectIndex].collider.GetComponent<TouchRaycastTarget>().gameItemObject as HeroInteractionObject;
        touchControlledHero.hero.MoveToAction(interactionObject);
        m_currentHeroTouchID = -1;
        Highlight(interactionObject, GlobalParams.game.objectClickHighlightColor, GlobalParams.game.objectClickHighlightDuration);
        return;
      }

      // Finally walkable ground: the hero walks to the hit point, and the touch stays tracked, so
      // dragging continues through the default move below.
      int groundIndex = Array.FindIndex(hits, (RaycastHit h) =>
      {
        var nms = h.collider.GetComponent<NavMeshSource>();
        return nms && !(nms.area == NavMeshAreas.Area.NotWalkable);
      });
      if (groundIndex != -1)
      {
        var hit = hits[groundIndex];
        touchControlledHero.hero.MoveTo(hit.point);
        AutoEffect.Create(_MoveToPointEffect, hit.point, Quaternion.identity);
        return;
      }
    }
    else if (t.phase == Touch.Phase.End || t.phase == Touch.Phase.Abort)
    {
      m_currentHeroTouchID = -1;
    }


    // DEFAULT MOVE
    var targetPoint = Vector3.zero;
    // Projects the touch onto a horizontal plane at the hero's height; the flag stays true while
    // the finger is down and turns false on End, when the marker effect is also shown.
    if (GetTouchPoint(t.pos, touchControlledHero.hero.transform.position, ref targetPoint))
    {
      touchControlledHero.hero.MoveTo(targetPoint, t.phase != Touch.Phase.End);
      if (t.phase == Touch.Phase.End)
        AutoEffect.Create(_MoveToPointEffect, targetPoint, Quaternion.identity);
    }
  }

  public void Pause(bool pause)
  {
    // Repeated calls with the same value do nothing; unpausing always sets timeScale to 1,
    // whatever it was before the pause.
    if (m_paused == pause)
      return;

    m_paused = pause;
    Time.timeScale = pause ? 0 : 1;
  }

  public void RenderMap(Texture2D texture, Bounds bounds)
	{
    // Lights are switched off before the map is drawn into the texture.
    m_lightManager.SwitchOffAllLights();
		MapRender.Render(texture, bounds);
	}

  public void SetOverloadBackpack(int overload)
  {
    m_backpackOverload = overload;
  }

  public void Init(LevelBase level, Canvas worldCanvas)
  {
    // Order matters: the camera must exist before heroes get it, and m_initialized must be set
    // before queued actions, which may call InitWorldUI, run.
    m_level = level;
    m_worldCanvas = worldCanvas;
    terrainAreas = level.terrainAreas;

    // Musics
    if (level.overridenGameMusic)
    {
      // A level override replaces the playlist with that single clip.
      m_musicClips = new[] { level.overridenGameMusic };
    }
    else
    {
      // The chapter's dungeon music beats interior music, which beats the regular game music,
      // selected from the current location flags.
      var music = GlobalParams.sound.chapters[App.game.currentLocationChapterIndex];
      m_musicClips = pellavel.utils.Array.GetNonNull(App.game.currentLocationDungeon? music.dungeonMusic : App.game.currentLocationInterior ? music.interiorMusic : music.gameMusic);
    }
    // Each time a track ends the callback starts another random clip from m_musicClips.
    MusicManager.SetAtEndCallback(PlayNextMusic, 1f);
    PlayNextMusic();

    // Heroes
    for (int i = 0; i < App.game.localHeroCount; ++i)
    {
      var hr = App.game.localHeroes[i];
      var hd = new HeroData();
      // Hero i gets input source i, so the order of local heroes decides which device controls
      // which hero.
      hd.Reset(GameItemObject.GetByLOID<Hero>(hr.instanceID), GameInput.GetPlayerInput(i));
      var targetHealthBar = ObjectCreator.CreateHealthBar();
      var targetHealthBarTransform = targetHealthBar.transform;
      // The marker's bar is parked far above the scene until ProcessLocalHero finds a target.
      targetHealthBarTransform.position = HIDE_TARGET_POINT;
      hd.SetTargetSign(targetHealthBarTransform, targetHealthBar);
      if (i == 0)
      {
        m_heroCamera = Instantiate(_HeroCamera);
        m_heroCamera.Reset(hd.transform.position);
        // Only the master, in a random location that has a saved position, restores the first
        // hero's saved transform, stores it in the location state and broadcasts it.
        if (App.isMaster && App.game.currentLocationRandom && App.game.currentLocationSavePos != null)
        {
          var pos = App.game.currentLocationSavePos;
          App.game.GetCurrentLocation().SetObjectState_Transform(hr.instanceID, pos);
          hd.transform.position = pos.position.asVector;
          hd.transform.rotation = pos.rotation.asQuaternion;
          rpg.game.QHEvents.SendM2A_Transform(hr.instanceID, pos);
        }
      }
      else if (App.isCouch)
      {
        var pos = GameHelpers.FindAddHeroPoint();
        App.game.GetCurrentLocation().SetObjectState_Transform(hr.instanceID, pos);
        hd.transform.position = pos.position.asVector;
        rpg.game.QHEvents.SendM2A_Transform(hr.instanceID, pos);
      }
      hd.hero.SetCamera(m_heroCamera);
      m_localHeroes.Add(hd);
    }
    // Chosen after all heroes are added, since it scans m_localHeroes.
    touchControlledHero = GetHeroControlledByTouch();

    // World-space UI is rendered by the hero camera.
    worldCanvas.worldCamera = m_heroCamera.camera;

    m_lightManager.Reinit();

    m_heroTransparentManager = new HeroTransparentObjectsManager();

    m_initialized = true;

    ProcessGameActions();

    // Handlers receive this instance as me, so the lambdas reach instance state through me.
    GameEvents.SubscribeForEvent(QHEventType.A2A_ItemLoosed, this, (me, e) => me.OnLooseItem(e));
    GameEvents.SubscribeForEvent(QHEventType.S2S_ItemDropped, this, (me, e) => me.OnDropEvent(e));

    // Gampelay object creations via events
    GameEvents.SubscribeForEvent(new[] { QHEventType.M2A_GameItemAdded, QHEventType.S2S_GameItemAdded }, this, (me, e) => {
      // Ignores events for objects that already exist or that the current location doesn't know;
      // new objects are placed at the event position with zero rotation.
      var p = e.As<QHEvents.GameItemAddedParams>();
      if (p == null)
        return;
      if (GameItemObject.GetByLOID(p.loid))
        return;
      var locationObject = App.game.location.GetObject(p.loid);
      if (locationObject == null)
        return;
      var gi = locationObject.gameItem;

      var gio = gi.InstantiateGIObject(p.loid, new Transformation(p.position, Rotation.ZERO), true);
      if (!gio) return;
      // Weapons, hats and shields are moved to a height of 1000, out of view, and skip the hero
      // and navmesh handling.
      if (gi.type == GameItem.Type.Weapon || gi.type == GameItem.Type.Hat || gi.type == GameItem.Type.Shield)
      {
        gio.transform.SetY(1000f);
        return;
      }
      
      // A recreated local hero's record is rebound to the new object; the added-to-location event
      // is sent for every hero, and a coop hero whose player isn't ready stays inactive.
      if (p.hero)
      {
        var hd = me.GetHeroData(p.loid);
        if (hd != null)
        {
          hd.Reset(gio as Hero, hd.input);
          if (App.game.IsLocalHero(p.loid))
            hd.hero.SetCamera(me.m_heroCamera);
          if (App.isCouch)
          {
            var point = GameHelpers.FindAddHeroPoint();
            App.game.GetCurrentLocation().SetObjectState_Transform(p.loid, point);
            hd.transform.position = point.position.asVector;
            rpg.game.QHEvents.SendM2A_Transform(p.loid, point);
          }
        }
        rpg.game.QHEvents.SendS2S_CustomEvent(p.loid, new QHEvents.CustomEventParams() { eventName = "heroAddedToLocation" });
        if (App.isCoop)
        {
          var coopPlayer = App.coop.GetPlayer(p.loid);
          if (coopPlayer != null)
          {
            if (!coopPlayer.ready)
              gio.gameObject.SetActive(false);
          }
        }
        return;
      }

      // Other objects add their NavMeshSources, and the navmesh is rebuilt in the background only
      // when AddNavmeshSources returns true.
      var navMeshSources = gio.GetComponentsInChildren<NavMeshSource>();
      if (me.m_level.AddNavmeshSources(navMeshSources))
        me.m_level.UpdateNavMeshAsync();
    });

    GameEvents.SubscribeForEvent(QHEventType.M2A_GameItemDeleted, this, (me, e) => {
      // The area mask entry is removed even when no object for the id exists any more.
      var go = GameItemObject.GetByLOID(e.receiver);
      if (go)
        go.DestroyImmediate();

      GameObjectNavMeshAreaMask.Remove(e.receiver);
    });

    GameEvents.SubscribeForEvent(QHEventType.A2A_Dig, this, (me, e) => {
      ObjectCreator.CreatePit(e.As<Position>().asVector);
    });

    // Background music
    GameEvents.SubscribeForEvent(QHEventType.M2A_PlayMusic, this, (me, e) => {
      // "#default" returns to the random location playlist; any other string is played by name.
      var musicName = e.asString;
      if (musicName == "#default")
        me.PlayNextMusic();
      else
        MusicManager.PlayMusic(musicName, 1f, 1f);
    });

    GameEvents.SubscribeForEvent(QHEventType.M2A_PlayCutscene, this, (me, e) => {
      // Nothing in this class switches the camera back out of cutscene mode.
      me.m_heroCamera.SetMode(HeroCamera.Mode.Cutscene);
    });

    // Registers the "doAction" channel that ManualUpdate pops each unpaused frame.
    ClientEvents.Subscribe("Gameplay", "doAction");
  }

  private void OnDestroy()
  {
    // Clearing the end callback stops the music manager from calling PlayNextMusic on a destroyed
    // instance.
    MusicManager.SetAtEndCallback(null, 0f);
    terrainAreas = null;
  }

  public bool InitWorldUI(RectTransform ui)
  {
    // Fails for a null transform or before Init; true as the second argument keeps the element's
    // world position when reparenting.
    if (!ui || !m_initialized)
      return false;

    ui.SetParent(m_worldCanvas.transform, true);

    return true;
  }

  public void AddUpdatable(IUpdatable u)
  {
    // Null and duplicates are ignored; the duplicate check is a linear scan.
    if (u == null)
      return;

    if (m_updatables.Contains(u))
      return;

    m_updatables.Add(u);
  }

  public void RemoveUpdatable(IUpdatable u)
  {
    if (u == null)
      return;

    // Swap-remove: the last element fills the freed slot, e.g. [A,B,C,D] minus B gives [A,D,C].
    // Because ManualUpdate walks the list backwards, an updatable removing itself gets an
    // already-updated element in its slot, so none is skipped.
    var index = m_updatables.IndexOf(u);
    if (index == -1)
      return;

    m_updatables[index] = m_updatables[m_updatables.Count - 1];
    m_updatables.RemoveAt(m_updatables.Count - 1);
  }

  public void OverrideLightsPoint(Transform point)
  {
    m_overrideLightsPoint = point;
  }

  public void ManualUpdate(float dt)
  {
    // Camera effects are refreshed only on the transition back to no UI, not every frame.
    if (App.onUI != m_onUI)
    {
      m_onUI = App.onUI;
      if (m_onUI == OnUIType.None)
        m_heroCamera.UpdateEffects();
    }

    if (m_paused)
    {
      // Real delta time is used because timeScale is 0 while paused; heroes still get input and
      // updates with dt.
      UpdateCamera(GameTime.realDeltaTime);
      m_lightManager.ManualUpdate(m_overrideLightsPoint ? m_overrideLightsPoint.position : m_heroCamera.lightsPoint);
      m_localHeroes.ForEach(hd => ProcessLocalHero(dt, hd));
      return;
    }

    ProcessGameActions();

    // Drop events are double-buffered: OnDropEvent writes to m_dropEvents2 and the swap below
    // moves it to the front, so an event is animated on the second ManualUpdate after it arrives.
    foreach(var e in m_dropEvents)
      DropGameItem(e);
    m_dropEvents.Clear();
    var tmp = m_dropEvents2;
    m_dropEvents2 = m_dropEvents;
    m_dropEvents = tmp;

    ProcessBonuses(dt);
    ProcessLooses(dt);

    // The count is taken first, so updatables added during this loop start on the next frame.
    var n = m_updatables.Count;
    for (int i = n - 1; i >= 0; --i)
      m_updatables[i].OnUpdate(dt);

    // Each highlighter is advanced and dropped once it reports complete.
    m_highlighters.RemoveAll(h => { h.Update(); return h.complete; });

    var heroPos = Vector3.zero;
    int heroCount = 0;
    
    // Queued doAction payloads go to the touch-controlled hero; payloads that aren't
    // HeroInteractionObject reach it as null.
    ClientEvents.PopEvents("Gameplay", "doAction", data => {
      if (touchControlledHero)
        touchControlledHero.hero.DoAction(data as HeroInteractionObject);
    });

    // The listener sits 1 unit above the average of the living local heroes, e.g. heroes at
    // (0,0,0) and (4,0,2) give (2,1,1); with none alive it isn't moved.
    foreach (var hd in m_localHeroes)
    {
      ProcessLocalHero(dt, hd);
      if (hd && hd.hero.alive)
      {
        heroPos += hd.transform.position;
        ++heroCount;
      }
    }
    if(heroCount > 0)
      Sound.SetListenerPos(heroPos / heroCount + new Vector3(0, 1, 0), Quaternion.identity);

    UpdateCamera(dt);

    m_lightManager.ManualUpdate(m_overrideLightsPoint ? m_overrideLightsPoint.position : m_heroCamera.lightsPoint);
    // For each hero, the ray starts 1 unit from the hero toward the camera and ends at the camera,
    // e.g. hero (0,0,0) and camera (0,10,0) give a start of (0,1,0).
    if (m_heroTransparentManager != null)
    {
      var camPos = heroCamera.transform.position;
      for (int i = 0; i < m_localHeroes.Count; i++)
      {
        var hero = m_localHeroes[i];
        if (!hero) continue;
        var heroPoint = hero.hero.transform.position;
        var camToTarget = camPos - heroPoint;
        camToTarget.Normalize();
        heroPoint += camToTarget * 1f;

        if (m_heroRays.Count <= i)
        {
          m_heroRays.Add(new Tuple<Vector3, Vector3>(heroPoint, camPos));
        }
        else
        {
          m_heroRays[i] = new Tuple<Vector3, Vector3>(heroPoint, camPos);
        }
      }

      // Extra rays left over from a larger hero count are trimmed.
      if (m_heroRays.Count > m_localHeroes.Count)
        m_heroRays.RemoveRange(m_localHeroes.Count, m_heroRays.Count - m_localHeroes.Count);

      m_heroTransparentManager.Update(m_heroRays);

    }

    // Skips heroes of players with a higher coopID than ours; if one of the remaining heroes
    // stands within half our hero's radius, our hero is raised 1 unit, e.g. radius 0.6 gives a 0.3
    // threshold.
    if (App.isCoop && firstHero)
    {
      // Correct hero main position for 2 or 4 player (if other coop player nearby)
      var pos = firstHero.transform.position;
      foreach (var hero in App.game.heroes)
      {
        if (hero.instanceID == App.game.firstHeroID)
          continue;

        var coopPlayer = App.coop.GetPlayer(hero.instanceID);
        if (coopPlayer == null || (App.coop.player.coopID < coopPlayer.coopID))
          continue;

        var heroObject = GameItemObject.GetByLOID(hero.instanceID);
        if (!heroObject)
          continue;

        if ((heroObject.transform.position - pos).magnitude > firstHero.hero.radius * 0.5f)
          continue;

        firstHero.transform.SetY(pos.y + 1);
        return;
      }
    }
  }

  private void UpdateCamera(float dt)
  {
    // Dead or falling heroes are left out, so the camera follows only heroes that are still
    // playing; the list is reused each frame.
    m_cameraTargetsPos.Clear();
    foreach (var h in m_localHeroes)
    {
      if (h && h.hero.alive && !h.hero.fall)
        m_cameraTargetsPos.Add(h.transform.position);
    }
    m_heroCamera.ManualUpdate(m_cameraTargetsPos, dt);
  }

  private void ProcessLocalHero(float dt, HeroData hd)
  {
    // Runs both paused and unpaused; records whose hero is gone are skipped.
    if (!hd)
      return;

    var hero = hd.hero;

    // At Attack or Dungeon: target sign
    var target = hero.GetMeleeTarget();

    // The marker is hidden for no target, a dead target or hero, enemies with maxHealth of 200 or
    // more, and HP-type targets; otherwise it sits on the target, scaled to 2.1 times its radius,
    // e.g. radius 0.5 gives 1.05.
    if (hd.targetSign)
    {
      if (target == null
          || !target.alive
          || !hero.alive
          || (target.lo.behaviorType == BehaviorType.Enemy && target.target.maxHealth >= 200)
          || target.lo.behaviorType == BehaviorType.HP)
        hd.targetSign.position = HIDE_TARGET_POINT;
      else
      {
        hd.targetSign.position = target.GetPosition();
        var sz = target.radius * 2.1f;
        hd.targetSign.localScale = new Vector3(sz, sz, sz);

        if (hd.targetHeathBar)
        hd.targetHeathBar.progress = target.target.health / target.target.maxHealth;
      }
    }

    //
    //	Input
    //

    // Hack for correctly set axes on joystick and keyboard
    if (!App.lockHeroControl)
    {
      // Skipped entirely while App.lockHeroControl is set, but hero.ManualUpdate below still runs.
      var move = hd.input.move;
      var moveAxis = move.axes;

      var view = hd.input.view;
      var viewAxis = view.axes;

      // Sending zero only once on release keeps the idle stick from overriding touch or joystick
      // moves every frame.
      if (moveAxis.sqrMagnitude != 0)
      {
        hero.MoveTo(moveAxis);
        hd.onMove = true;
      }
      else
      {
        if (hd.onMove)
        {
          hero.MoveTo(Vector2.zero);
          hd.onMove = false;
        }
      }

      // Facing is sent every frame, even for a zero view axis.
      hero.FaceTo(viewAxis);

      // Applied after the stick so it wins this frame; the flag is shared, so the first hero
      // processed here consumes it.
      if (m_newJoystickValue)
      {
        hero.MoveTo(m_joystickAxis);
        m_newJoystickValue = false;
      }

      if (touchControlledHero == hero)
      {
        // Held on-screen buttons report pressed with no change, because the press edge was already
        // sent by OnAction or Block.
        if (hd.touchAction)
          hero.OnAction(true, false);
        else
          hero.OnAction(hd.input.action.pressed, hd.input.action.changed);
        if (hd.touchBlock)
          hero.Block(true, false);
        else
          hero.Block(hd.input.block.pressed, hd.input.block.changed);
      }
      else
      {
        hero.OnAction(hd.input.action.pressed, hd.input.action.changed);
        hero.Block(hd.input.block.pressed, hd.input.block.changed);
      }

      // Dig, three skill slots (0 to 2) and four quick panel slots (0 to 3) fire only on the frame
      // their button goes down.
      if (hd.input.dig.down)
        hero.Dig();

      if (hd.input.skill1.down)
        UseSkill(0, hero.loid);
      if (hd.input.skill2.down)
        UseSkill(1, hero.loid);
      if (hd.input.skill3.down)
        UseSkill(2, hero.loid);

      if (hd.input.quickPanel1.down)
        UseQuickPanelItem(0, hero.loid);
      if (hd.input.quickPanel2.down)
        UseQuickPanelItem(1, hero.loid);
      if (hd.input.quickPanel3.down)
        UseQuickPanelItem(2, hero.loid);
      if (hd.input.quickPanel4.down)
        UseQuickPanelItem(3, hero.loid);
    }

    // Runs even while hero control is locked.
    hero.ManualUpdate(dt);
  }

  public void OnJoystick(Vector2 axis)
  {
    // Picked up by ProcessLocalHero on the next hero update.
    m_joystickAxis = axis;
    m_newJoystickValue = true;
  }

  private void OnDropEvent(IEvent e)
  {
    var gio = GameItemObject.GetByLOID(e.receiver);
    if (!gio)
      return;

    // Hidden at once so it isn't seen before the arc starts; DropGameItem reactivates it later.
    gio.gameObject.SetActive(false);
    m_dropEvents2.Add(e);
  }

  private void UseQuickPanelItem(int quickSlotIndex, string heroID)
  {
    // The item is used through an event rather than directly, with quickPanel marking a
    // quick-panel slot.
    QHEvents.SendS2S_UseItem(heroID, new QHEvents.UseItemParams(){ slot = quickSlotIndex, quickPanel = true });
  }

  private bool GetTouchPoint(Vector2 touchPos, Vector3 planePoint, ref Vector3 point)
  {
    // Returns false without a camera, or when the ray never meets the plane through planePoint.
    if (!m_heroCamera)
      return false;

    var plane = new Plane(Vector3.up, planePoint);
    var ray = m_heroCamera.camera.ScreenPointToRay(touchPos);
    float enter = 0;
    if (!plane.Raycast(ray, out enter))
      return false;

    point = ray.GetPoint(enter);
    return true;
  }

  private void Highlight(MonoBehaviour obj, Color color, float duration)
  {
    if (!obj)
      return;

    var highlighter = new ObjectHighlighter();
    // Covers all child renderers; ManualUpdate advances it each unpaused frame until it completes.
    highlighter.AddHighglight(obj.GetComponentsInChildren<Renderer>());
    highlighter.Highlight(color, duration);
    m_highlighters.Add(highlighter);
  }
  
  /// <summary>
  /// Linear scan of local heroes; returns null for remote or unknown IDs.
  /// </summary>
  private HeroData GetHeroData(string heroID)
  {
    foreach (var hd in m_localHeroes)
    {
      if (hd.heroID == heroID)
        return hd;
    }
    return null;
  }

  private HeroData GetHeroControlledByTouch()
  {
    foreach (var hd in m_localHeroes)
    {
      // Any mode other than ControllerOnly accepts touch, so the first such hero in list order
      // wins.
      if (hd.input.mode != InputActionsMode.ControllerOnly)
        return hd;
    }
    return null;
  }

  //  Music

  private void PlayNextMusic()
  {
    // Without clips nothing plays, including from the end-of-track callback.
    if (m_musicClips == null || m_musicClips.Length == 0)
      return;

    MusicManager.PlayMusic(m_musicClips[Random.Default.Next(m_musicClips.Length)], 1, 1, false);
  }

  private void Error(string func, string error)
  {
    // Messages are prefixed with "Gameplay." and the function name.
    LOG.Error("Gameplay." + func + ": " + error);
  }

  /// <summary>
  /// Conditional on DEBUG, so calls are removed from non-DEBUG builds; the body is empty.
  /// </summary>
  [Conditional("DEBUG")]
  private void Break(string func, string message)
  {
  }

  /// <summary>
  /// Far above the scene, so the target marker is hidden without being deactivated.
  /// </summary>
  private readonly Vector3 HIDE_TARGET_POINT = new Vector3(0, 10000, 0);

  //
  // GameItems
  //
  private const float BONUS_DROP_HALF_FLY_TIME = 0.4f;
  /// <summary>
  /// Together with the half fly time of 0.4s, a 2 unit rise gives gravity -25 and an upward speed
  /// of 10 in Drop.
  /// </summary>
  private const float BONUS_DROP_DROP_FLY_HEIGHT = 2f;
  /// <summary>
  /// Per-index delay, so items dropped together leave one after another.
  /// </summary>
  private const float BONUS_DROP_SEQUENCE_DELAY = 0.1f;
  /// <summary>
  /// Number of landing directions tried; it also sizes m_dropTries.
  /// </summary>
  private const int BONUS_DROP_SEEK_TRY = 8;
  /// <summary>
  /// Radius in which a navmesh point is sampled around each candidate spot.
  /// </summary>
  private const float BONUS_DROP_SEEK_AREA = 2f;
  /// <summary>
  /// Hop length lies between this and BONUS_DROP_MAX_DISTANCE, times the drop-type multiplier.
  /// </summary>
  private const float BONUS_DROP_MIN_DISTANCE = 1f;
  private const float BONUS_DROP_MAX_DISTANCE = 1.5f;
  private const float BONUS_DROP_POS_RANDOM = 0.1f;
  /// <summary>
  /// Longest path that still counts as reachable when checking candidate spots.
  /// </summary>
  private const float BONUS_DROP_MAX_PATH_LENGTH = 5f;
  /// <summary>
  /// Per-index delay between lost-item effects.
  /// </summary>
  private const float ITEM_LOOSE_SEQUENCE_DELAY = 0.12f;

  private List<BonusDrop> m_bonuses = new List<BonusDrop>();
  private List<LoosedItem> m_loosedItems = new List<LoosedItem>();
  private List<ObjectHighlighter> m_highlighters = new List<ObjectHighlighter>();

  private void DropGameItem(IEvent e)
  {
    var param = e.As<QHEvents.DropItemParams>();
    if (param == null)
      return;

    // Other drops use 1.5 as the multiplier and chests use 1.7 with a 0.5s extra delay; every
    // other type keeps 1 and no delay.
    var distanceMultiplier = 1f;
    var startDelay = 0f;
    // A zero drop direction is replaced with a random one.
    var dropDir = (param.dropDir != Position.ZERO) ? param.dropDir.asVector : Random.Default.NextDir3();
    switch (param.dropType)
    {
      case QHEvents.DropItemParams.DropType.Other:
        distanceMultiplier = BONUS_DROP_MAX_DISTANCE;
        break;
      case QHEvents.DropItemParams.DropType.Chest:
        distanceMultiplier = 1.7f;
        startDelay = 0.5f;
        break;
    }

    var go = GameItemObject.GetByLOID(e.receiver);
    if (!go)
      return;

    // Reactivated so Drop can read it; Drop hides it again until its delay runs out.
    go.gameObject.SetActive(true);

    var bonus = Drop(go, param.position.asVector, dropDir, param.dropType, distanceMultiplier, param.downPos.asVector);
    
    if (bonus == null)
      return;

    // E.g. chest item with sequence index 3: 3 × 0.1 + 0.5 = 0.8s before it appears.
    bonus.startDelay = param.dropSequenceIndex * BONUS_DROP_SEQUENCE_DELAY + startDelay;
    if (param.playSound)
      bonus.dropSound = GlobalParams.game.dropSound;

    // Send to other players
    if (param.sendOther && App.isMultiplayer)
    {
      var drop = go.behavior.asDrop;
      var p = new QHEvents.ItemDroppedParams();
      p.position = param.position;
      p.downPos = new Position(bonus.downPos);
      p.amount = drop.dropAmount;
      p.dropSequenceIndex = param.dropSequenceIndex;
      if (drop.dropItem.needSave)
        p.gameItem = drop.dropItem;
      else
        p.itemID = drop.dropItem.itemID;
      
      QHEvents.ItemDroppedParams.Flags flags = 0;
      if (param.playSound)
        flags |= QHEvents.ItemDroppedParams.Flags.PlaySound;
      if (param.dropType == QHEvents.DropItemParams.DropType.Chest)
        flags |= QHEvents.ItemDroppedParams.Flags.Chest;
      p.flags = (byte)flags;

      QHEvents.SendA2O_ItemDropped(e.receiver, p);
    }
  }

  /// <summary>
  /// In-flight state of one dropped item: arc parameters, delay and timing, plus the components
  /// made pickable on landing.
  /// </summary>
  private class BonusDrop
  {
    public GameItemObject item;
    public DropObject drop;
    public HeroInteractionObject hio;
    public GameObject gameObject;
    public Transform transform;

    public Vector3 startPos;
    public Vector3 downPos;
    public Vector3 startVelocity;
    /// <summary>
    /// Vertical acceleration (negative) and total flight time, computed in Drop.
    /// </summary>
    public float g;
    public float t;

    public float startDelay;
    public float time;

    public AudioClip dropSound;
    public bool onDrop;

    /// <summary>
    /// Toggles both the pick trigger and selection, whichever components exist.
    /// </summary>
    public void SetPickable(bool pickable)
    {
      if (drop)
        drop.SetPickable(pickable);
      if (hio)
        hio.SetSelectable(pickable);
    }
  }

  /// <summary>
  /// Result of one landing attempt: whether a navmesh point was found, whether a hero could pick it
  /// immediately, and whether it is reachable.
  /// </summary>
  private struct DropTry
  {
    public bool actual;
    public Vector3 pos;
    public bool pickable;
    public bool hasPath;
  }

  /// <summary>
  /// Reused by every Drop call; entries are read only when all tries of that call have run, so each
  /// read slot was written in that call.
  /// </summary>
  private DropTry[] m_dropTries = new DropTry[BONUS_DROP_SEEK_TRY];

  private BonusDrop Drop(GameItemObject item, Vector3 dropPos, Vector3 dropDir, QHEvents.DropItemParams.DropType dropType, float distanceMultiplier = 1, Vector3 downPos = default(Vector3))
  {
    if (!item)
      return null;

    DropObject drop = item.GetComponent<DropObject>();
    // Quest items fly to the local hero nearest to the drop point who is closer than the given
    // landing point; if no hero is closer, they land where they were dropped.
    if (Game.IsQuestItem(item.itemID)) {
      bool heroFound = false;
      foreach (var hd in m_localHeroes) {
        if (!hd)
          continue;

        if ((dropPos - hd.transform.position).sqrMagnitude < (dropPos - downPos).sqrMagnitude) {
          downPos = hd.transform.position;
          heroFound = true;
        }
      }
      if (!heroFound)
        downPos = dropPos;
    } else if (downPos == Vector3.zero) {
      // A reachability check from heroes is needed for chests, or when some hero can reach the
      // drop point within 5 units of path.
      bool needFindPath = dropType == QHEvents.DropItemParams.DropType.Chest;
      if (!needFindPath) {
        foreach (var hd in m_localHeroes)
          if (hd && NavMeshHelpers.IsPathExist(hd.hero.transform.position, dropPos, NavMeshAreas.heroWalkableMask, BONUS_DROP_MAX_PATH_LENGTH)) {
            needFindPath = true;
            break;
          }
      }

      // Flattened to the ground plane; a zero direction stays zero, so every candidate is then
      // sampled around the drop point itself.
      dropDir.y = 0;
      dropDir.Normalize();
      bool validDownPosFound = false;
      int maxTry = BONUS_DROP_SEEK_TRY;
      float dTheta = 45;
      float randAngle = dropDir == Vector3.zero ? Random.Default.NextSym(30) : Random.Default.NextSym(15);
      for (int tryIndex = 0; tryIndex < maxTry; tryIndex++) {
        // Candidates fan out from the drop direction: try indices 0 to 7 give angle steps 0, -1,
        // 1, -2, 2, -3, 3, -4 times 45°, plus a random offset shared by all tries.
        int sign = (tryIndex + 1) / 2;
        if ((tryIndex & 1) != 0)
          sign = -sign;
        Vector3 hopDir = Quaternion.AngleAxis(dTheta * sign + randAngle, Vector3.up) * dropDir;
        float hopLength = Random.Default.Next(BONUS_DROP_MIN_DISTANCE, BONUS_DROP_MAX_DISTANCE) * distanceMultiplier;
        var area = BONUS_DROP_SEEK_AREA;
        // A candidate counts only if a hero-walkable navmesh point lies within 2 units of it.
        if (!NavMesh.SamplePosition(dropPos + hopDir * hopLength, out var hit, area, NavMeshAreas.heroWalkableMask)) {
          m_dropTries[tryIndex].actual = false;
        }
        else {  // valid nav mesh point found

          m_dropTries[tryIndex].actual = true;
          m_dropTries[tryIndex].pos = hit.position;
          m_dropTries[tryIndex].pickable = false;
          m_dropTries[tryIndex].hasPath = false;

          downPos = hit.position;

          // Marked pickable when any local hero could pick it up right where it lands.
          if (drop != null)
            foreach (var hd in m_localHeroes)
              if (hd && hd.hero.IsPickable(downPos, drop.pickTrigger.radius)) {
                m_dropTries[tryIndex].pickable = true;
                break;
              }
          

          // Without needFindPath a path from the drop point is enough; with it, some hero must
          // reach the spot. In that branch needFindPath is always true, so the ternary always
          // passes the maximum length.
          if (!needFindPath)
            m_dropTries[tryIndex].hasPath = NavMeshHelpers.IsPathExist(dropPos, downPos, NavMeshAreas.heroWalkableMask, BONUS_DROP_MAX_PATH_LENGTH);
          else {
            foreach (var hd in m_localHeroes)
              if (hd)
                if (NavMeshHelpers.IsPathExist(hd.transform.position, downPos, NavMeshAreas.heroWalkableMask, needFindPath ? BONUS_DROP_MAX_PATH_LENGTH : 0)) {
                  m_dropTries[tryIndex].hasPath = true;
                  break;
                }
          }

          // The first spot that is reachable and not instantly pickable is accepted.
          if (m_dropTries[tryIndex].hasPath && !m_dropTries[tryIndex].pickable) {
            validDownPosFound = true;
            break;
          }
        }
      }

      // Fallback order: an instantly pickable spot, then any reachable one, then any sampled one,
      // and finally the drop point.
      if (!validDownPosFound) {
        var actualIndex = Array.FindIndex(m_dropTries, dt => dt.actual && dt.pickable);
        if (actualIndex != -1)
          downPos = m_dropTries[actualIndex].pos;
        else {
          actualIndex = Array.FindIndex(m_dropTries, dt => dt.actual && dt.hasPath);
          if (actualIndex != -1)
            downPos = m_dropTries[actualIndex].pos;
          else {
            actualIndex = Array.FindIndex(m_dropTries, dt => dt.actual);
            if (actualIndex != -1)
              downPos = m_dropTries[actualIndex].pos;
            else
              downPos = dropPos;
          }
        }
      }

      // Small random offset of up to 0.1 on x and z so stacked drops don't overlap exactly.
      downPos += new Vector3(Random.Default.NextSym(BONUS_DROP_POS_RANDOM), 0, Random.Default.NextSym(BONUS_DROP_POS_RANDOM));
    }

    // With the constants, g = -2·2/0.4² = -25 and vy = 10. Landing level with the start gives dy =
    // 2, a fall time of sqrt(4/25) = 0.4 and a duration of 0.8s.
    var g = -2 * BONUS_DROP_DROP_FLY_HEIGHT / (BONUS_DROP_HALF_FLY_TIME * BONUS_DROP_HALF_FLY_TIME);
    var vy = -g * BONUS_DROP_HALF_FLY_TIME;
    var dy = Mathf.Abs(dropPos.y + BONUS_DROP_DROP_FLY_HEIGHT - downPos.y);
    var fallTime = Mathf.Sqrt(Mathf.Abs(2 * dy / g));
    var duration = BONUS_DROP_HALF_FLY_TIME + fallTime;
    var startVelocity = (downPos - dropPos) / duration;
    startVelocity.y = vy;

    var bonus = new BonusDrop();
    bonus.item = item;
    bonus.drop = drop;
    bonus.hio = item.GetComponent<HeroInteractionObject>();
    bonus.gameObject = item.gameObject;
    bonus.transform = item.transform;
    bonus.startPos = dropPos;
    bonus.downPos = downPos;
    bonus.startVelocity = startVelocity;
    bonus.g = g;
    bonus.t = duration;

    // Starts hidden and unpickable; ProcessBonuses shows it after the delay and makes it pickable
    // on landing.
    bonus.transform.position = dropPos;
    bonus.SetPickable(false);
    bonus.gameObject.SetActive(false);

    m_bonuses.Add(bonus);

    return bonus;
  }

  private void ProcessBonuses(float dt)
  {
    // Iterates backwards so RemoveAt doesn't skip entries.
    for (var i = m_bonuses.Count - 1; i >= 0; --i)
    {
      var bonus = m_bonuses[i];
      // Drops whose object was destroyed are removed.
      if (!bonus.gameObject)
      {
        m_bonuses.RemoveAt(i);
        continue;
      }

      // Time that passes the delay isn't carried into flight time.
      if (bonus.startDelay > 0)
      {
        bonus.startDelay -= dt;
        if (bonus.startDelay > 0)
          continue;
      }

      if (!bonus.onDrop)
      {
        // The first active frame shows the object and plays the sound at the start point.
        bonus.onDrop = true;
        bonus.gameObject.SetActive(true);

        if (bonus.dropSound)
          Sound.PlaySoundAtPoint(bonus.dropSound, bonus.startPos, 0, false, Sound3DRange.Default);
      }

      if (bonus.transform)
      {
        bonus.time += dt;
        var end = false;
        if (bonus.time >= bonus.t)
        {
          bonus.time = bonus.t;
          end = true;

          // Snapped exactly to the landing point to remove the last frame's overshoot.
          bonus.transform.position = bonus.downPos;
        }
        else
        {
          float t = bonus.time;
          // Horizontal position is interpolated linearly and height follows the parabola, e.g. at
          // t = 0.4 the height is start + 10·0.4 − 25·0.08 = start + 2, the peak.
          Vector3 pos = Vector3.Lerp(bonus.startPos, bonus.downPos, t / bonus.t);
          pos.y = bonus.startPos.y + bonus.startVelocity.y * t + bonus.g * (t * t * 0.5f);
          bonus.transform.position = pos;
        }

        if (!end)
          continue;

        // The position is committed once the item has landed, and then it becomes pickable.
        bonus.item.UpdatePosition(false);
        bonus.SetPickable(true);
      }

      m_bonuses.RemoveAt(i);
    }
  }

  /// <summary>
  /// Visual-only effect of an item lost by a hero; it uses its own object and is destroyed when the
  /// effect ends.
  /// </summary>
  private class LoosedItem
  {
    public GameItemObject item;
    public GameObject gameObject;
    public Transform transform;

    public Vector3 startPos;
    public Vector3 downPos;
    public Vector3 startVelocity;
    public float g;
    public float duration;

    public float startDelay;
    public float time;

    public AudioClip sound;
    public bool onDrop;
  }

  private void OnLooseItem(IEvent e)
  {
    // Only losses by local heroes are shown.
    var hd = GetHeroData(e.receiver);
    if (!hd)
      return;

    var param = e.As<QHEvents.ItemLoosedParams>();
    if (param == null)
      return;

    // A game item is created from the ID only to show it on the effect object.
    var gi = GameItemManager.CreateGameItem(param.itemID);
    if (!gi) return;

    LoosedItem li = new LoosedItem();
    var li_go = ObjectCreator.CreateLoosedItem();
    li.gameObject = li_go.gameObject;
    li.transform = li_go.transform;
    li.startPos = hd.transform.position;

    // Rises from the hero with speed 8 and a positive g of 1, so it speeds up upward, e.g. after
    // 0.5s it is 8·0.5 + 0.5·0.25 = 4.125 units up.
    li.startVelocity = new Vector3(0, 8, 0);

    li.duration = 0.5f;
    li.g = 1;
    // Index-based delay, e.g. index 2 waits 0.24s.
    li.startDelay = param.sequenceIndex * ITEM_LOOSE_SEQUENCE_DELAY;
    li.sound = param.playSound ? GlobalParams.game.dropSound : null;

    m_loosedItems.Add(li);

    li.gameObject.SetActive(false);

    li_go.SetItem(gi, param.amount, li.duration * 0.9f);

    li_go.transform.position = li.startPos;
  }

  private void ProcessLooses(float dt)
  {
    for (int i = m_loosedItems.Count - 1; i >= 0; --i)
    {
      var li = m_loosedItems[i];

      // Same delay handling as ProcessBonuses; x and z stay at the start point.
      if (li.startDelay > 0)
      {
        li.startDelay -= dt;
        if (li.startDelay > 0)
          continue;
      }

      if (!li.onDrop)
      {
        li.onDrop = true;
        li.gameObject.SetActive(true);

        if (li.sound)
          Sound.PlaySoundAtPoint(li.sound, li.startPos, 0, false, Sound3DRange.Default);
      }

      li.time += dt;
      float t = li.time;

      Vector3 pos = li.startPos;
      pos.y = li.startPos.y + li.startVelocity.y * t + li.g * (t * t * 0.5f);
      li.transform.position = pos;

      // Destroyed once its duration is reached.
      if (li.time >= li.duration)
      {
        ObjectHelper.Destroy(li.gameObject);
        m_loosedItems.RemoveAt(i);
      }
    }
  }

  /// <summary>
  /// Reused each frame by UpdateCamera to avoid allocations.
  /// </summary>
  private List<Vector3> m_cameraTargetsPos = new List<Vector3>(4);

  /// <summary>
  /// One segment per local hero index, from near the hero to the camera, passed to the transparency
  /// manager.
  /// </summary>
  private List<Tuple<Vector3, Vector3>> m_heroRays = new List<Tuple<Vector3, Vector3>>(4);
  private List<IUpdatable> m_updatables = new List<IUpdatable>(100);

  /// <summary>
  /// Front and back buffers for drop events; see ManualUpdate for the swap.
  /// </summary>
  private List<rpg.game.IEvent> m_dropEvents = new List<rpg.game.IEvent>(64);
  private List<rpg.game.IEvent> m_dropEvents2 = new List<rpg.game.IEvent>(64);
  
  // Joystick
  private Vector2 m_joystickAxis = Vector2.zero;

  // Lights
  private SimpleLightManager m_lightManager = new SimpleLightManager();
}
}
