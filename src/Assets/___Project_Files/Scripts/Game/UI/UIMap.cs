/*
 * A minimap window that projects level positions into the map rect and places markers there for
 * location objects, quest targets, NPCs and heroes. Init stores the render and fog-of-war
 * callbacks, binds the fog texture and builds markers from the current location. OnOpenWindow
 * renders the map texture. UpdateMap runs on open and on every ManualUpdate; it toggles markers
 * and moves hero markers. NPC markers are added as HIO_NPC components appear in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pellavel;
using pellavel.unity;
using rpg.gameitem;
using rpg.location;
using rpg.gameobject;
using rpg.game;
using rpg.questsystem;
using Hero = rpg.gameitem.Hero;
using Interactable = rpg.location.Interactable;

namespace rpg.ui
{
  public class UIMap : Window
  {
    [SerializeField] private RawImage _Map;
    
    [SerializeField] private RawImage _Mask;

    [SerializeField] private Text _LevelName;

    [SerializeField] private RectTransform _HeroMarker;
    [SerializeField] private RectTransform[] _HeroCoopMarkers;
    [SerializeField] private RectTransform _TreasureMarker;
    [SerializeField] private RectTransform _NPCMarker, _NPCNewQuestMarker;
    [SerializeField] private RectTransform _TaskMarker;
    [SerializeField] private RectTransform _ExitMarker;
    [SerializeField] private RectTransform _DungeonMarker;
    [SerializeField] private RectTransform _DoorMarker;
    [SerializeField] private RectTransform _KeyMarker;
    [SerializeField] private RectTransform _ChestMarker;

    [SerializeField] private RectTransform _TorchMarker;
    [SerializeField] private RectTransform _UsedTorchMarker;

    /// <summary>
    /// Pairs a location object with its marker. tiles caches the DunGen tiles that overlap the
    /// object, for visit checks.
    /// </summary>
    private class Marker
    {
      public ILocationObject lo;
      public RectTransform marker;
      public Level_DunGen.Tile[] tiles;
    }

    private class Task
    {
      public Marker marker;
      public TaskNode task;
      public QuestNode quest;
    }

    /// <summary>
    /// Each NPC has an ordinary marker and a need-interaction marker, and Show displays one of them
    /// based on npc.needInteraction. setActive is UIMap's SetActive(Marker, bool), so the usual
    /// hidden, visited and in-rect filters still apply.
    /// </summary>
    private class NPC
    {
      public HIO_NPC npc;
      public Marker marker;
      public Marker needInteractionMarker;
      public Action<Marker, bool> setActive;

      public void Show() 
      {
        setActive(marker, !npc.needInteraction);
        setActive(needInteractionMarker, npc.needInteraction);
      }

      public void Hide()
      {
        setActive(marker, false);
        setActive(needInteractionMarker, false);
      }
    }

    public delegate void GetTaskPoints(List<Vector3> taskPos);
    
    private List<NPC> m_npcs = new List<NPC>();

    private List<Task> m_tasks = new List<Task>();
    private List<Marker> m_exits = new List<Marker>();
    private List<Marker> m_treasures = new List<Marker>();
    private List<Marker> m_doors = new List<Marker>();
    private List<Marker> m_chests = new List<Marker>();
    
    private List<Marker> m_torches = new List<Marker>();
    private List<Marker> m_usedTorches = new List<Marker>();
    
    private Bounds m_levelBounds;
    private Level_DunGen m_dungenLevel;

    private Action<Texture2D> m_renderMap;
    private Action m_updateFogOfWar;
    private Texture2D m_texture;

    private Vector2 m_scale;
    private Vector2 m_offset;
    private float m_markerScale;

    /// <summary>
    /// Stays false if Init threw before its end, which keeps UpdateMap from touching partly built
    /// state.
    /// </summary>
    private bool m_initialized;

    public void Init(Action<Texture2D> renderMapTexture, Action updateFogOfWar,
                     LevelBase level, Texture fogOfWarTexture)
    {
      // Exceptions are logged, not rethrown, so a failed setup leaves the map blank instead of
      // breaking the caller.
      try
      {
        m_renderMap = renderMapTexture;
        m_updateFogOfWar = updateFogOfWar;
        _Map.material.SetTexture("_MaskTex", fogOfWarTexture);
        _Mask.texture = fogOfWarTexture;
        Init(level);
      }
      catch (Exception e)
      {
        LOG.Exception("UIMap.Init", e);
      }
    }

    /// <summary>
    /// Marker lists are never cleared here, so each call appends another set of markers.
    /// </summary>
    private void Init(LevelBase level)
    {
      m_levelBounds = level.mapRenderBounds;
      m_dungenLevel = level as Level_DunGen;

      bool isDungeonLevel = Game.IsDungeonLevel(App.game.currentLocationID);

      // Hide markers
      _NPCMarker.gameObject.SetActive(false);
      // The templates stay hidden; CreateMarker activates each clone, so only the clones appear.
      _NPCNewQuestMarker.gameObject.SetActive(false);
      _TaskMarker.gameObject.SetActive(false);
      _ExitMarker.gameObject.SetActive(false);
      _DungeonMarker.gameObject.SetActive(false);
      _TreasureMarker.gameObject.SetActive(false);
      _DoorMarker.gameObject.SetActive(false);
      _ChestMarker.gameObject.SetActive(false);
      _KeyMarker.gameObject.SetActive(false);
      _TorchMarker.gameObject.SetActive(false);
      _UsedTorchMarker.gameObject.SetActive(false);
      
      // Update current locationName
      _LevelName.text = Localization.GetSubstitution(App.game.currentLocationID);
      
      // initialize markers and store
      var mapRect = _Map.rectTransform.rect;
      // Example: a 200x100 level on a 400x400 map rect with min (-200,-200) gives maxSize 200 and
      // m_scale (2,2). The offset is (-200,-100), so the level fills the width and is centered
      // vertically.
      Vector2 levelSize = m_levelBounds.size.To2D() + new Vector2(0, 0);
      float maxSize = Mathf.Max(levelSize.x, levelSize.y);
      float scaleK = 1/maxSize;
      var scaleSize = new Vector2(scaleK, scaleK);
      m_scale = Vector2.Scale(mapRect.size, scaleSize);
      m_offset = mapRect.min;
      m_offset += Vector2.Scale(Vector2.Scale(mapRect.size, Vector2.one - Vector2.Scale(levelSize, scaleSize)), new Vector2(0.5f, 0.5f));
      m_markerScale = Mathf.Max(Mathf.Clamp01(120/maxSize), 0.7f);
      m_markerScale = 1;

      // Inactive objects get no marker, and objects activated later are not picked up.
      foreach (var o in App.game.GetCurrentLocation().GetAllLocationObjects())
      {
        if (!o.active) continue;
        switch (o.behaviorType)
        {
          case BehaviorType.iOneTime:
            // One-time objects get a marker only when their item ID contains "chest".
            if (o.gameItem.itemID.Contains("chest"))
              m_chests.Add(CreateMarker(_ChestMarker, o));
            break;
          case BehaviorType.iDoor:
            if (o.gameItem.itemID.Contains("chest")) 
              m_chests.Add(CreateMarker(_ChestMarker, o));
            else
              m_doors.Add(CreateMarker(_DoorMarker, o));
            break;
          case BehaviorType.iGate:
            m_doors.Add(CreateMarker(_DoorMarker, o));
            break;
          case BehaviorType.iExit:
            // The dungeon marker is used when the current level or the exit's destination is a
            // dungeon level.
            var m = CreateMarker((isDungeonLevel || Game.IsDungeonLevel(o.behavior.asExit.location)) ? _DungeonMarker : _ExitMarker, o);
            m_exits.Add(m);
            break;
          case BehaviorType.iTreasure:
            m_treasures.Add(CreateMarker(_TreasureMarker, o));
            break;
          case BehaviorType.iTorch:
            var lo = o;
            // Each torch gets both a lit and a used marker at the same spot; UpdateMap shows one
            // of them based on interacted.
            m_torches.Add(CreateMarker(_TorchMarker, lo));
            m_usedTorches.Add(CreateMarker(_UsedTorchMarker, lo));
            break;
        }
      }
      
      App.game.questSystem.ForeachNode<TaskNode>((TaskNode taskNode) => 
      {
        // A task gets a marker only if it is incomplete and points at an existing object, and its
        // first incoming node is an incomplete quest with pointer set.
        if (!taskNode.complete && !string.IsNullOrEmpty(taskNode.objectPointerID))
        {
          ILocationObject lo = App.game.location.GetObject(taskNode.objectPointerID);
          if (lo != null)
          {
            var quest = taskNode.inNodes[0] as QuestNode;
            if (quest != null && quest.pointer && !quest.complete)
            {
              var task = new Task() { task = taskNode, quest = quest, marker = CreateMarker(_TaskMarker, lo) };
              m_tasks.Add(task);
            }
          }
        }
      });

      var scale = new Vector3(m_markerScale, m_markerScale, m_markerScale);
      // In coop or couch play the single hero marker stays hidden. Coop markers all start hidden,
      // and UpdateHero reveals the ones in use.
      if (App.isCoop || App.isCouch) 
      { 
        _HeroMarker.gameObject.SetActive(false);
        _HeroCoopMarkers.ForEach(m => m.transform.localScale = scale);
      }
      else _HeroMarker.transform.localScale = scale;
      _HeroCoopMarkers.ForEach(m => m.gameObject.SetActive(false));

      m_initialized = true;
    }

    /// <summary>
    /// Skips null NPCs and NPCs already tracked, so the per-update scene scan adds no duplicates.
    /// New markers start hidden until the NPC loop in UpdateMap shows them.
    /// </summary>
    private void AddNPC(HIO_NPC npc)
    {
      if (!npc) return;
      if (m_npcs.Find(_n => _n.npc == npc) != null) return;

      var lo = App.game.location.GetObject(npc.loid);
      var n = new NPC();
      n.npc = npc;
      n.marker = CreateMarker(_NPCMarker, lo);
      n.needInteractionMarker = CreateMarker(_NPCNewQuestMarker, lo);
      n.setActive = SetActive;
      m_npcs.Add(n);
      n.Hide();
    }

    //
    // Open & Close
    //

    protected override void OnOpenWindow()
    {   
      try
      {      
        // The 1024x1024 texture is created and filled with the background color once. Later opens
        // reuse it and only call the render callback again.
        if (m_renderMap != null)
        {
          if (!m_texture)
          {
            m_texture = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
            m_texture.FillTexture(GlobalParams.map.backColor);
            m_texture.Apply();
            m_texture.wrapMode = TextureWrapMode.Clamp;
            _Map.texture = m_texture;
          }

          m_renderMap(m_texture);
        }
  
        UpdateMap();
      }
      catch { }
    }

    public override void ManualUpdate(float dt)
    {
      base.ManualUpdate(dt);
      UpdateMap();
    }

    protected override void OnCloseWindow()
    {
    }

    public void TeleportToPoint(BaseEventData e)
    {
    }

    //
    // Update map
    //

    private void UpdateMap()
    {
      if (!m_initialized)
        return;

      // Scans the scene on every update to pick up NPCs spawned after Init.
      var npcs = GameObject.FindObjectsOfType<HIO_NPC>();
      foreach (var npc in npcs)
        AddNPC(npc);

      // Update exits
      m_exits.ForEach(e => SetActive(e, e.lo.active));
      m_doors.ForEach(e => SetActive(e, e.lo.active));
      m_chests.ForEach(e => 
      {
        // A chest shows until it is interacted with, and only while its scene object exists and is
        // active in the hierarchy.
        var active = e.lo.active && !e.lo.behavior.asInteractable2.interacted;
        if (active)
        {
          GameItemObject goo = GameItemObject.GetByLOID(e.lo.loid);
          if (!goo || !goo.gameObject.activeInHierarchy)
            active = false;
        }
        SetActive(e, active);
      });
      
      m_torches.ForEach(e => SetActive(e, e.lo.active && !((Interactable)e.lo.behavior).interacted));
      m_usedTorches.ForEach(e => 
      {
        SetActive(e, e.lo.active && ((Interactable)e.lo.behavior).interacted);
        // The used torch whose ID matches currentLocationTorchID is drawn at 1.5x scale.
        e.marker.localScale = e.lo.loid == App.game.currentLocationTorchID ? new Vector3(1.5f, 1.5f, 1f) : Vector3.one;
      });

      // Update treasures
      m_treasures.ForEach(t => 
      {
        // A treasure marker disappears once it is dug up or its behavior is hidden.
        bool active = t.lo.active && !((Interactable_Treasure)t.lo.behavior).digged && !t.lo.behavior.hidden;
        SetActive(t.marker, active);
      });
      
      // Update tasks
      m_tasks.ForEach(t => 
      {
        // Shows a task marker only while its quest is the current node and neither the task nor
        // the quest is complete.
        bool active = App.game.questSystem.IsCurrentNode(t.quest) && !t.task.complete && !t.quest.complete;
        SetActive(t.marker, active);
      });

      // Update heroes
      if (App.isCoop)
      {
        _HeroCoopMarkers.ForEach(m => m.gameObject.SetActive(false));
        foreach (var hero in App.game.heroes)
        {
          // Coop markers are indexed by each player's coopID. Couch play uses the order of local
          // heroes.
          var marker = _HeroCoopMarkers[App.coop.GetPlayer(hero.instanceID).coopID];
          UpdateHero(marker, hero);
        }
      }
      else if (App.isCouch)
      {
        int k = 0;
        foreach (var hero in App.game.localHeroes)
        {
          var marker = _HeroCoopMarkers[k];
          UpdateHero(marker, hero);
          k++;
        }
      }
      else
      {
        UpdateHero(_HeroMarker, App.game.firstHero);
      }

      // Update NPC
      foreach (var n in m_npcs)
      {
        if (!n.npc || !n.npc.gameObject.activeInHierarchy)
          n.Hide();
        else
          n.Show();
      }

      // The fog-of-war callback runs last in each update.
      if (m_updateFogOfWar != null)
        m_updateFogOfWar();
    }

    /// <summary>
    /// Example with the Init numbers: a 2D offset of (100,50) from the bounds min maps to
    /// (100,50)*2 + (-200,-100) = (0,0), the rect center.
    /// </summary>
    private Vector2 GetMapPos(Vector3 pos)
    {
      return Vector2.Scale((pos - m_levelBounds.min).To2D(), m_scale) + m_offset;
    }

    /// <summary>
    /// Inverse of GetMapPos: removes the offset, then divides by the scale.
    /// </summary>
    private Vector3 GetWorldPos(Vector2 pos)
    {
      pos = Vector2.Scale(pos - m_offset, new Vector2(1/m_scale.x, 1/m_scale.y));
      return pos.To3D() + m_levelBounds.min;
    }

    private void SetPos(RectTransform marker, Vector3 pos)
    {
      marker.localPosition = GetMapPos(pos);
    }

    private void SetPos(RectTransform marker, Transform obj)
    {
      SetPos(marker, obj.position);
    }

    private void SetActive(Marker m, bool active)
    {
      // A marker shows only if it was requested, its behavior is not hidden and its tiles were
      // visited.
      SetActive(m.marker, active && !m.lo.behavior.hidden && Visited(m));
    }

    private void SetActive(RectTransform m, bool active)
    {
      // Markers that fall outside the map rect are hidden rather than drawn past its edge.
      m.gameObject.SetActive(active && _Map.rectTransform.rect.Contains(m.localPosition));
    }

    private bool Visited(Marker m)
    {
      // Non-DunGen levels, and objects that overlap no tile, count as visited.
      if (!m_dungenLevel || m.tiles == null || m.tiles.Length == 0) return true;
      return m.tiles.Any(t => m_dungenLevel.IsTileVisited(t));
    }

    private Marker CreateMarker(RectTransform prefab, ILocationObject lo)
    {
      var marker = GameObject.Instantiate(prefab);
      marker.gameObject.SetActive(true);
      // Reparenting with worldPositionStays false puts the clone's localPosition in the template
      // parent's space, the space GetMapPos produces.
      marker.SetParent(prefab.parent, false);
      marker.localScale = new Vector3(m_markerScale, m_markerScale, m_markerScale);
      marker.localPosition = GetMapPos(lo.transform.position.asVector);

      return new Marker { lo = lo, marker = marker, tiles = GetTiles(lo) };
    }

    private Level_DunGen.Tile[] GetTiles(ILocationObject lo)
    {
      if (!m_dungenLevel)
        return null;

      // Any tile whose bounds intersect a one-unit box around the object counts as overlapping.
      var objectBounds = new Bounds(lo.transform.position.asVector, Vector3.one);
      return m_dungenLevel.allTiles
                .Where(t => t.bounds.Intersects(objectBounds))
                .ToArray();
    }

    private void UpdateHero(RectTransform heroMarker, Hero hero)
    {
      // A hero with no location object leaves its marker unchanged; in coop the markers were
      // hidden first, so it stays hidden.
      var lo = App.game.location.GetObject(hero.instanceID);
      if (lo == null) return;      

      heroMarker.gameObject.SetActive(true);
      SetPos(heroMarker, lo.transform.position.asVector);
    }
  }
}
