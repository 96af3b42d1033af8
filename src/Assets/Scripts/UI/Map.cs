/*
 * Runs the world map scene. Init turns every open map level into a Crossroad node and every road
 * curve whose two ends are both open into a Road edge. It restores progress from the saved
 * MapParams, places the hero and queues camera scroll points. ManualUpdate is called every frame.
 * It applies scroll input, keeps the focused level in step with UI selection, and moves the hero
 * along a Dijkstra road path or a straight ShipPath. Curve points crossed on a road may start a
 * random encounter or reveal a treasure; these add temporary crossroads joined by ProxyRoad edges.
 * In co-op, only the master moves the hero, and other players mirror its position and events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;
using rpg.game;
using pellavel;

namespace rpg.ui
{
	/// <summary>
	/// Init must run before ManualUpdate, because Init creates the graph, the hero reference and
	/// the map state that ManualUpdate reads.
	/// </summary>
	public class Map : MonoBehaviour 
	{
		#region private

		/// <summary>
		/// Holds the road being travelled now and the roads still ahead, in order. MoveAlongPath
		/// moves path[0] into onRoad each time onRoad arrives.
		/// </summary>
		private class Path
		{
			public Road onRoad;
			public List<Road> path = new List<Road>();
		}

		/// <summary>
		/// Map progress stored in the current save under the key "world_map". Init loads it, or
		/// creates a new instance if none exists. It is written only in LoadLevel, so changes made
		/// on the map persist only once a level is loaded.
		/// </summary>
		[DataContract]
		private class MapParams
		{
			[DataContract]
			public class RoadPoint
			{
				[DataMember] public int pointIndex;

				[DataMember] public string level1;

				[DataMember] public string level2;

				[DataMember] public string levelID;
			}

			[DataContract]
			public class RoadEvents
			{
				/// <summary>
				/// Non-forced road events are skipped while this is above zero.
				/// GenerateNextRoadEvent sets it to 1, and each ordinary level loaded decrements
				/// it. So after an event, one ordinary level must be played before another random
				/// event can occur.
				/// </summary>
				[DataMember] public int levelsToNextEvent;

				[DataMember] public MapRoadPoint.PointType nextEventType;
			}

			[DataContract]
			public class MapLevelState
			{
				[DataMember] public LevelState state;
			}

			/// <summary>
			/// The last level loaded from the map. Init falls back to it when the previous location
			/// is not a known crossroad.
			/// </summary>
			[DataMember] public string currentLevel = null;

			/// <summary>
			/// Set when the hero leaves for an encounter or a road treasure level, so the next Init
			/// can put the hero back on that road point. Init clears it after reading it.
			/// </summary>
			[DataMember] public RoadPoint onRoadPoint = null;

			[DataMember] public RoadEvents roadEvents = new RoadEvents();

			/// <summary>
			/// Discovery state per level ID. It makes the open effect and scroll-to show only the
			/// first time a level is seen open.
			/// </summary>
			[DataMember] public Dictionary<string, MapLevelState> levelStates = new Dictionary<string, MapLevelState>();

			/// <summary>
			/// Treasure points that were revealed but not yet entered. Init rebuilds their
			/// crossroads, and LoadLevel removes an entry when its level is loaded.
			/// </summary>
			[DataMember] public List<RoadPoint> roadLevels = new List<RoadPoint>();

			/// <summary>
			/// Encounter scenes already chosen. They are filtered out only while some encounter
			/// candidate is still unplayed.
			/// </summary>
			[DataMember] public List<string> playedRobbery = new List<string>();

			/// <summary>
			/// Treasure scenes already chosen. They are always filtered out, so each treasure scene
			/// is picked at most once.
			/// </summary>
			[DataMember] public List<string> playedTreasure = new List<string>();

			/// <summary>
			/// Scenes from a point's own scene list that were flagged playOnce. They are removed
			/// from every later candidate list.
			/// </summary>
			[DataMember] public List<string> playedOnlyOnce = new List<string>();


			/// <summary>
			/// Returns the entry for levelID. When it is missing, a new entry with state None is
			/// stored first, so callers can assign state on the result directly.
			/// </summary>
			public MapLevelState GetLevelState(string levelID)
			{
				MapLevelState mapLevelState;

				if (!levelStates.TryGetValue(levelID, out mapLevelState))
				{
					mapLevelState = new MapLevelState();
					levelStates[levelID] = mapLevelState;
				}

				return mapLevelState;
			}
		}

		/// <summary>
		/// Init moves a level from None to Open the first time it is seen open; LoadLevel sets
		/// Played.
		/// </summary>
		private enum LevelState
		{
			/// <summary>
			/// NOT DISCOVERED YET.
			/// </summary> 
			None,

			Open,

			Played
		}

		/// <summary>
		/// A straight-line move from a world position to a crossroad. It is computed in the
		/// destination level's local space and converted back to world space on every step.
		/// </summary>
		private class ShipPath
		{
			public Crossroad destination { get; private set; }

			public Vector3 currentPos { get; private set; }

			public Vector3 dir { get; private set; }

			/// <summary>
			/// With zero distance, duration is 0, so the path counts as arrived before the first
			/// Move.
			/// </summary>
			public bool arrived { get { return time >= duration; } }

			private float duration;

			private float time;

			private Vector3 startPos;

			private Vector3 endPos;

			private float speed;


			public ShipPath(Vector3 from, Crossroad to, float speed)
			{
				destination = to;

				// destination is assigned first because ToLocal and ToWorld read
				// destination.level.transform.
				startPos = ToLocal(from);

				// Converts the world speed into local units by measuring one world unit along x in
				// the level's local space. For example, a level scaled uniformly by 2 maps one
				// world unit to 0.5 local units, which halves the speed value.
				this.speed = speed * (ToLocal(Vector3.right) - ToLocal(Vector3.zero)).magnitude;

				// The target is this crossroad's end of its first road, or the level's own
				// position when it has no roads.
				endPos = to.roads.Count > 0 ? to.roads[0].GetPosition(to) : to.level.transform.position;
				endPos = ToLocal(endPos);

				dir = endPos - startPos;
				// Duration is local distance divided by local speed: a distance of 10 at speed 2
				// takes 5 seconds. It must be computed before dir is normalized.
				duration = dir.magnitude / this.speed;
				dir = dir.normalized;

				currentPos = from;
			}

			/// <summary>
			/// Advances the timer and places the ship at startPos + dir*time*speed. Once time
			/// reaches duration, it snaps to endPos so the ship never overshoots.
			/// </summary>
			public void Move(float dt)
			{
				time += dt;

				if (time < duration)
				{
					var pos = startPos + dir * (time * speed);
					currentPos = ToWorld(pos);
					return;
				}

				currentPos = ToWorld(endPos);
			}

			private Vector3 ToLocal(Vector3 pos)
			{
				return destination.level.transform.InverseTransformPoint(pos);
			}

			private Vector3 ToWorld(Vector3 pos)
			{
				return destination.level.transform.TransformPoint(pos);
			}
		}

		/// <summary>
		/// A graph edge wrapping one MapRoad curve between two crossroads. distance is the Dijkstra
		/// weight and is copied once, at construction.
		/// </summary>
		private class Road
		{
			public MapRoad mapRoad { get; private set; }

			public Crossroad crossroad1 { get; private set; }

			public Crossroad crossroad2 { get; private set; }

			public float distance { get; private set; }

			public Crossroad currentDestination { get; protected set; }

			public bool arrived { get { return mapRoad.arrived; } }

			public Vector3 position { get { return mapRoad.GetPosition(); } }


			public Road(MapRoad mapRoad, Crossroad crossroad1, Crossroad crossroad2)
			{
				this.mapRoad = mapRoad;
				this.crossroad1 = crossroad1;
				this.crossroad2 = crossroad2;

				distance = mapRoad.distance;
			}

			/// <summary>
			/// Restarts the curve mover from the level of from (at pointIndex if given) and sets
			/// currentDestination to the opposite end. If from is neither end, currentDestination
			/// stays from.
			/// </summary>
			public virtual void Reset(Crossroad from, int pointIndex = -1)
			{
				mapRoad.Reset(from.level, pointIndex);

				if (crossroad1 == from)
				{
					currentDestination = crossroad2;
				}
				else if (crossroad2 == from)
				{
					currentDestination = crossroad1;
				}
				else
				{
					currentDestination = from;
				}
			}

			public void Stop()
			{
				mapRoad.Stop();
			}

			public Vector3 GetPosition(int pointIndex)
			{
				return mapRoad.GetPosition(pointIndex);
			}

			/// <summary>
			/// Returns the first curve point when cr is the road's level1 end, the last point when
			/// it is the level2 end, and Vector3.zero otherwise.
			/// </summary>
			public virtual Vector3 GetPosition(Crossroad cr)
			{
				if (mapRoad.level1 == cr.level)
				{
					return mapRoad.GetPosition(0);
				}

				if (mapRoad.level2 == cr.level)
				{
					return mapRoad.GetPosition(mapRoad.pointCount - 1);
				}

				return Vector3.zero;
			}
		}

		/// <summary>
		/// An edge from a road point crossroad (pointIndex1) to one end of the wrapped road.
		/// AddRoadPointCrossroad always passes -1 for that end. It shares the wrapped road's
		/// MapRoad, so travel covers part of the same curve, but its Dijkstra distance is the full
		/// curve length.
		/// </summary>
		private class ProxyRoad : Road
		{
			public int pointIndex1 { get; private set; }

			public int pointIndex2 { get; private set; }

			/// <summary>
			/// The curve index where travel on this proxy should stop; -1 means the curve end
			/// itself. Road_onUnexpectedPoint compares crossed points against it.
			/// </summary>
			public int currentDestinationPoint { get; protected set; }

			private Road road { get; set; }


			public ProxyRoad(Road road, Crossroad crossroad1, int pointIndex1, Crossroad crossroad2, int pointIndex2)
				: base(road.mapRoad, crossroad1, crossroad2)
			{
				this.pointIndex1 = pointIndex1;
				this.pointIndex2 = pointIndex2;

				this.road = road;
			}

			public override void Reset(Crossroad from, int pointIndex = -1)
            {
				if (pointIndex != -1)
				{
					LOG.Error("ProxyRoad.Reset: point index != -1");
				}
				// Starting from an end of the wrapped road: the mover resets from that end's level
				// at the index stored for from, which is -1 for proxies built by
				// AddRoadPointCrossroad.
				if (road.crossroad1 == from || road.crossroad2 == from)
				{
					// defaul Reset
					mapRoad.Reset(from.level, from == crossroad1 ? pointIndex1 : pointIndex2);
					currentDestinationPoint = from == crossroad1 ? pointIndex2 : pointIndex1;
					currentDestination = from == crossroad1 ? crossroad2 : crossroad1;
				}
				else if (crossroad1 == from)
				{
					mapRoad.Reset(crossroad2 == road.crossroad1 ? road.crossroad2.level : road.crossroad1.level, pointIndex1);
					currentDestinationPoint = pointIndex2;
					currentDestination = crossroad2;
				}
				else if (crossroad2 == from)
				{
					mapRoad.Reset(crossroad1 == road.crossroad1 ? road.crossroad2.level : road.crossroad1.level, pointIndex2);
					currentDestinationPoint = pointIndex1;
					currentDestination = crossroad1;
				}
			}

			/// <summary>
			/// Uses the stored curve index for an end whose index is not -1. Otherwise it falls
			/// back to matching the wrapped curve's end levels.
			/// </summary>
			public override Vector3 GetPosition(Crossroad cr)
            {
				if(pointIndex1 != -1 && crossroad1.level == cr.level)
                {
					return mapRoad.GetPosition(pointIndex1);
				}
				if (pointIndex2 != -1 && crossroad2.level == cr.level)
				{
					return mapRoad.GetPosition(pointIndex2);
				}
				return base.GetPosition(cr);
			}
		}

		/// <summary>
		/// A graph node. roads holds both real roads and proxy roads touching this level.
		/// </summary>
		private class Crossroad
		{
			public MapLevel level { get; private set; }

			public string levelID { get { return level.levelID; } }

			public List<Road> roads = new List<Road>();


			public Crossroad(MapLevel level)
			{
				this.level = level;
			}
		}

		/// <summary>
		/// The camera position and finger position captured at touch Begin. MoveCamera offsets from
		/// these, so a drag is measured from where the touch started.
		/// </summary>
		private class CameraMoveData
		{
			public Vector3 cameraStartPos;
			public Vector2 startPos;
		}

		[SerializeField] private pellavel.ui.LocalTouchProvider _TouchEvents;

		[SerializeField] private float _YScrollShift;

		/// <summary>
		/// The damping used by every Follow call on the autoscroll.
		/// </summary>
		[SerializeField] private float _CameraFollowDamping;

		/// <summary>
		/// Shown by LaunchEncounterEvent while an encounter waits to be loaded.
		/// </summary>
		[SerializeField] private GameObject _EncounterUI;

		private Level_Map m_level;

		private Camera m_camera;

		private CameraMoveData m_cameraMoveData = new CameraMoveData();

		/// <summary>
		/// Keyed by level ID. It holds open levels plus road point crossroads;
		/// AddRoadPointCrossroad overwrites any entry with the same ID.
		/// </summary>
		private Dictionary<string, Crossroad> m_crossroads = new Dictionary<string, Crossroad>();

		/// <summary>
		/// The selected crossroad. ManualUpdate reselects it whenever the UI has no selection.
		/// </summary>
		private Crossroad m_focusedLevel;

		private GameObject m_hero;

		/// <summary>
		/// When this is set, ManualUpdate runs MoveAlongPath and ignores m_shipPath that frame.
		/// </summary>
		private Path m_currentPath;

		private ShipPath m_shipPath = null;

		/// <summary>
		/// The node the hero stands at. It is updated when a path or ship path arrives and keeps
		/// the departure node while moving.
		/// </summary>
		private Crossroad m_currentCrossroad;

		private MapAutoScroll m_autoscroll = new MapAutoScroll();

		private const string ROAD_POINT_FIELD_NAME = "roadPoint";

		/// <summary>
		/// The encounter scene chosen by LaunchEncounterEvent. It is loaded by
		/// LoadRoadEventLocation.
		/// </summary>
		private string m_roadEventScene = null;

		private MapParams m_mapParams = null;

		/// <summary>
		/// With a ship, the hero sails straight to any chosen crossroad. The completeToPassOn
		/// blocking in ProcessNotAvailableCrossroads and MoveToCrossroad is not applied.
		/// </summary>
		private bool m_hasShip = false;

		/// <summary>
		/// Both flags return false, so only a road point's own force flag can bypass the random and
		/// counter checks.
		/// </summary>
		private bool forceRoadEvents { get { return forceRoadTreasureEvents || forceRoadEncounterEvents; } }

		private bool forceRoadTreasureEvents { get { return false; } }

		private bool forceRoadEncounterEvents { get { return false; } }

		/// <summary>
		/// Rolled once per Init. When false, non-forced road points never trigger events during
		/// this map visit.
		/// </summary>
		private bool m_roadPointsAllowed = false;

		/// <summary>
		/// Set when an encounter launches. It stops focus changes and level presses until the scene
		/// changes.
		/// </summary>
		private bool m_blockInteraction = false;

		private const float SHOW_NEW_LEVEL_TIME = 1.6f;

		private const float SCROLL_TO_NEW_LEVEL_DURATION = 0.8f;

		private const float SCROLL_TO_LEVEL_DURATION = 0.8f;

		/// <summary>
		/// Non-owners retry adding the hero net view every frame until the call reports success.
		/// </summary>
		private bool m_heroNetViewAdded = false;

		/// <summary>
		/// True on the master. Only the owner reacts to level presses and drives hero movement.
		/// </summary>
		private bool m_owner = false;
		#endregion

		#region GLOBAL

		public void Init(Level_Map level)
		{
			AotHelper.EnsureDictionary<string, MapParams.MapLevelState>();
			AotHelper.EnsureList<MapParams.RoadPoint>();

			Localization.LocalizeUI(gameObject);

			GameInput.SetInputToFirstAssigned();

			MusicManager.PlayMusic(GlobalParams.sound.worldMapMusic, 1f, 1f, true);

			m_level = level;
			
			m_owner = App.isMaster;
			m_hasShip = App.game.gameVariables.GetGlobalQuestVariable_Bool("has_ship");
			// The hero or the ship object acts as m_hero for positioning, rotation, following and
			// networking.
			m_hero = m_hasShip ? m_level.ship : m_level.hero;

			m_level.hero.SetActive(!m_hasShip);
			m_level.ship.SetActive(m_hasShip);

			if(!m_hasShip)
            {
				// In co-op, the portrait uses the master player's hero, so all clients show the
				// same character.
				m_level.heroImage.sprite = HeroCustomisationTextures.GetFullSprite((App.isCoop && App.coop.GetMasterPlayer() != null) ?
					App.coop.GetMasterPlayer().hero.instanceID : App.game.firstHeroID);
			}

			if (App.isCoop && m_owner)
			{
				App.coop.AddNetView_Transform("hero", m_hero, 5f);
			}

			if (m_owner)
			{
				m_level.ready = true;
			}

			m_roadPointsAllowed = pellavel.math.Random.Default.NextProbability(GlobalParams.wordlMap.roadEventProb);

			// A missing save entry yields null, and a fresh MapParams is used instead.
			m_mapParams = App.CurrentSave_LoadCustomData<MapParams>("world_map");
			if (m_mapParams == null)
			{
				m_mapParams = new MapParams();
			}

			m_autoscroll.Init(level.mapScrollRect);
			m_autoscroll.yScrollShift = _YScrollShift;

			_TouchEvents.OnTouchEvent += OnTouch;

			var gameVariables = App.game.gameVariables;

			m_camera = level.mapCamera;

			bool onlyCampAndTutorialAvailable = false;

			var allOpenedLevels = new List<MapLevel>();

			// A level becomes a crossroad when it is open, when it is the tutorial level, or when
			// it is a strange wood level that was bought.
			foreach(var mapLevel in level.levels)
			{
				mapLevel.Init(OnLevelPressed, m_owner);

				if (string.IsNullOrEmpty(mapLevel.levelID) == false)
				{
					if (gameVariables.IsLevelOpen(mapLevel.levelID) || mapLevel.levelID == "level_tutorial_v2" ||
						(Game.IsStrangeWoodLevel(mapLevel.levelID) && App.isStrangeWoodBought) || onlyCampAndTutorialAvailable)
					{
						var cr = new Crossroad(mapLevel);
						m_crossroads.Add(mapLevel.levelID, cr);

						mapLevel.SetOpen();

						var levelState = m_mapParams.GetLevelState(mapLevel.levelID);
						
						// Only a first sighting (None) plays the open effect, queues a scroll
						// point and stores Open. Open and Played levels are left as they are.
						switch(levelState.state)
						{
							case LevelState.None:
								{
									if (onlyCampAndTutorialAvailable == false)
									{
										mapLevel.ShowOpenEffect();
										allOpenedLevels.Add(mapLevel);
									}

									levelState.state = LevelState.Open;
									mapLevel.Select();

									break;
								}
								
							case LevelState.Open:
								{
									break;
								}
						}
					}
				}
			}

			var roads = new List<Road>();

			// A road joins the graph and is drawn only if both end levels are crossroads. Every
			// road, visible or not, gets the point callback.
			foreach (var r in m_level.GetRoads())
			{
				var roadVisible = m_crossroads.ContainsKey(r.level1.levelID) && m_crossroads.ContainsKey(r.level2.levelID);

				r.SetVisible(roadVisible);
				r.onUnexpectedPoint += Road_onUnexpectedPoint;

				if (roadVisible)
				{
					var road = new Road(r, m_crossroads[r.level1.levelID], m_crossroads[r.level2.levelID]);

					road.crossroad1.roads.Add(road);
					road.crossroad2.roads.Add(road);

					roads.Add(road);
				}
			}

			// Rebuilds crossroads for revealed treasure points. An entry is skipped if its road is
			// no longer in the graph or its point has no MapRoadPoint.
			foreach (var roadPoint in m_mapParams.roadLevels)
			{
				var road = GetRoad(roadPoint.level1, roadPoint.level2);

				if (road != null)
				{
					var point = road.mapRoad.GetPoint(roadPoint.pointIndex);

					var rp = GetRoadPoint(point);

					if (rp == null)
					{
						continue;
					}

					if (rp.mapLevel)
					{
						rp.mapLevel.Init(OnLevelPressed, m_owner);
						rp.mapLevel.SetLevelID(roadPoint.levelID);

						rp.mapLevel.SetOpen();

						AddRoadPointCrossroad(rp.mapLevel, road, roadPoint.pointIndex);
					}
				}
			}

			// Returning from a road level puts the hero on the saved point. An empty levelID means
			// an encounter, and a dummy level is used when the point has none. A levelID that is
			// not a crossroad is a treasure whose roadLevels entry LoadLevel removed, so its
			// crossroad is rebuilt here.
			if (m_mapParams.onRoadPoint != null)
			{
				var rp = m_mapParams.onRoadPoint;

				if (Game.IsRoadLevel(App.game.previousLocationID))
				{
					var road = GetRoad(rp.level1, rp.level2);

					if (road != null)
					{
						m_hero.transform.position = road.GetPosition(rp.pointIndex);

						if (string.IsNullOrEmpty(rp.levelID))
						{
							var point = road.mapRoad.GetPoint(rp.pointIndex);

							var rp1 = GetRoadPoint(point);

							if (rp1 != null)
							{
								m_currentCrossroad = AddRoadPointCrossroad((rp1.mapLevel) ? rp1.mapLevel : CreateEncounterDummyMapLevel(), road, rp.pointIndex);
							}
						}
						else if (!m_crossroads.TryGetValue(rp.levelID, out m_currentCrossroad)) // treasure?
						{
							var point = road.mapRoad.GetPoint(rp.pointIndex);

							var rp1 = GetRoadPoint(point);

							if (rp1 != null)
							{
								if (rp1.mapLevel != null)
								{
									m_currentCrossroad = AddRoadPointCrossroad(rp1.mapLevel, road, rp.pointIndex);
								}
							}
						}
					}
				}

				// Cleared in memory so it applies once. The change is stored only at the next
				// LoadLevel save.
				m_mapParams.onRoadPoint = null;
			}

			// Prefers the level just left, if it is a crossroad, over the saved currentLevel.
			var lastSelected = m_crossroads.ContainsKey(App.game.previousLocationID)
				? App.game.previousLocationID
				: m_mapParams.currentLevel;

			if (m_currentCrossroad == null)
			{
				// The fallback order is the last selected level, then "level_camp", then
				// "level_tutorial_v2". The last one is read with the indexer, so it must be among
				// the scene's levels.
				if (string.IsNullOrEmpty(lastSelected) || !m_crossroads.TryGetValue(lastSelected, out m_currentCrossroad))
				{
					if (m_crossroads.TryGetValue("level_camp", out m_currentCrossroad) == false)
					{
						m_currentCrossroad = m_crossroads["level_tutorial_v2"];
					}
				}
			}

			if (m_currentCrossroad != null)
			{
				// When leaving a completed level that has an exit road point, the hero is placed
				// at that point on one of the level's roads, through a dummy crossroad, instead of
				// at the level itself.
				if (m_currentCrossroad.level.levelID == lastSelected && m_currentCrossroad.level.exitLevelRoadPoint
					&& gameVariables.IsLevelCompleted(lastSelected))
				{
					Road road = null;

					var pointIndex = 0;

					foreach (var r in m_currentCrossroad.roads)
					{
						for (var i = 0; i < r.mapRoad.pointCount; ++i)
						{
							if (GetRoadPoint(r.mapRoad.GetPoint(i)) == m_currentCrossroad.level.exitLevelRoadPoint)
							{
								road = r;
								pointIndex = i;
								break;
							}
						}

						if (road != null)
						{
							break;
						}
					}

					if (road != null)
					{
						m_currentCrossroad = AddRoadPointCrossroad(CreateEncounterDummyMapLevel(), road, pointIndex);
					}
				}

				SetFocusedLevel(m_currentCrossroad);

				// A crossroad without roads puts the hero at the level's position. Otherwise the
				// first road is reset from here and stopped, and its start point is used.
				if (m_currentCrossroad.roads.Count == 0)
				{
					m_hero.transform.position = m_currentCrossroad.level.transform.position;
				}
				else
				{
					var road = m_currentCrossroad.roads[0];

					road.Reset(m_currentCrossroad);
					road.Stop();

					m_hero.transform.position = road.position;
				}
			}

			// If the hero stands on a dummy or non-selectable crossroad, focus moves to the first
			// neighbour that has a level ID and can be selected.
			if (m_currentCrossroad != null && (m_currentCrossroad.level.notSelectable || string.IsNullOrEmpty(m_currentCrossroad.level.levelID)))
			{
				if (m_currentCrossroad.roads.Count > 0)
				{
					foreach (var r in m_currentCrossroad.roads)
					{
						var cr = (r.crossroad1 != m_currentCrossroad) ? r.crossroad1 : r.crossroad2;

						if (!cr.level.notSelectable && !string.IsNullOrEmpty(cr.level.levelID))
						{
							SetFocusedLevel(cr);
							break;
						}
					}
				}
			}

			// Walks the graph from the tutorial. Every level reached only beyond an uncompleted
			// completeToPassOn level becomes not selectable.
			ProcessNotAvailableCrossroads(m_crossroads["level_tutorial_v2"], false, new HashSet<Crossroad>());

			SetCameraPos(m_camera.transform.position);

			// With no newly opened levels, the view jumps to the hero. Otherwise, for new levels A
			// and B it jumps to A, holds 1.6s, scrolls 0.8s to B, holds 1.6s, then scrolls 0.8s
			// back to the hero.
			if (allOpenedLevels.Count == 0)
			{
				ScrollToHero();
			}
			else
			{ 
				var instantScrollFlag = true;

				foreach (var mapLevel in allOpenedLevels)
				{
					if (mapLevel.mapObject)
					{
						m_autoscroll.AddScrollPoint(mapLevel.mapObject.transform, SCROLL_TO_NEW_LEVEL_DURATION, SHOW_NEW_LEVEL_TIME);

						if (instantScrollFlag)
						{
							m_autoscroll.ScrollImmediately();
							m_autoscroll.AddScrollPoint(mapLevel.mapObject.transform, 0f, SHOW_NEW_LEVEL_TIME);
							instantScrollFlag = false;
						}
					}
				}

				ScrollToHero(false, SCROLL_TO_NEW_LEVEL_DURATION);

				// Still true only if no new level had a mapObject, so the view jumps straight to
				// the hero.
				if (instantScrollFlag)
				{
					m_autoscroll.ScrollImmediately();
				}
			}

			if (App.isCoop)
			{
				App.coop.onMapEvent += OnMultiplayerEvent;

				if (m_owner == false)
				{
					// Non-owners do not move the hero themselves, so their camera follows the
					// networked hero transform.
					m_autoscroll.Follow(m_hero.transform, _CameraFollowDamping);
				}
			}

			// The fog mask is built only while the story is unfinished. Afterwards both darkness
			// objects are hidden.
			if (App.game.storyComplete == false)
			{
				BuildMap();
			}
			else
			{
				m_level.darkness.gameObject.SetActive(false);
				m_level.darknessOut.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A depth-first walk. A node receives the flag passed in by the node that reached it, so a
		/// blocker stays selectable while nodes behind it are marked. With seenCrossroads, a node
		/// reachable both around and through a blocker takes the flag of whichever route reaches it
		/// first.
		/// </summary>
		private void ProcessNotAvailableCrossroads(Crossroad crossroad, bool notAvailable, HashSet<Crossroad> seenCrossroads)
		{
			seenCrossroads.Add(crossroad);

			if (notAvailable)
			{
				crossroad.level.SetNotSelectable();

				if (crossroad.level.notAvailableObject)
				{
					crossroad.level.notAvailableObject.SetActive(true);
				}
			}

			if (!m_hasShip)
			{
				// With a ship, the flag never turns on, so no level gets marked.
				notAvailable |= crossroad.level.completeToPassOn && !App.game.gameVariables.IsLevelCompleted(crossroad.levelID);
			}

			foreach (var road in crossroad.roads)
			{
				var next = road.crossroad1;

				if (next != crossroad && !seenCrossroads.Contains(next))
				{
					ProcessNotAvailableCrossroads(next, notAvailable, seenCrossroads);
				}

				next = road.crossroad2;

				if (next != crossroad && !seenCrossroads.Contains(next))
				{
					ProcessNotAvailableCrossroads(next, notAvailable, seenCrossroads);
				}
			}
		}

		/// <summary>
		/// Does nothing until an encounter scene is pending. The owner loads it; a non-owner only
		/// reports that it is ready.
		/// </summary>
		public void LoadRoadEventLocation()
		{
			if (string.IsNullOrEmpty(m_roadEventScene))
			{
				return;
			}

			if (m_owner)
			{
				LoadLevel(m_roadEventScene);
			}
			else
			{
				App.coop.SetReadyToLoadLevel(true);
			}
		}

		public void ManualUpdate(float dt)
		{
			m_autoscroll.Update(dt);

			if (m_level.mapHUD.paused == false)
            {
				var scrollView = m_level.mapScrollRect;

				// Axis input is scaled by the scroll rect's sensitivity and dt, then clamped to
				// the normalized range 0 to 1.
				var yscroll = UI.input.verticalScroll.value * scrollView.scrollSensitivity * dt;
				var xscroll = UI.input.horizontalScroll.value * scrollView.scrollSensitivity * dt;

				scrollView.verticalNormalizedPosition = Mathf.Clamp01(scrollView.verticalNormalizedPosition + yscroll);
				scrollView.horizontalNormalizedPosition = Mathf.Clamp01(scrollView.horizontalNormalizedPosition + xscroll);

				if (m_owner && !m_autoscroll.onFollowing)
				{
					// When the owner scrolls by more than 0.01 while not following the hero,
					// queued scroll points are dropped so manual scrolling wins.
					if (Mathf.Abs(yscroll) > 0.01f || Mathf.Abs(xscroll) > 0.01f)
					{
						m_autoscroll.ClearScrollPoints();
					}
				}
			}

			if (m_owner && 
				m_blockInteraction == false &&
				m_level.mapHUD.paused == false)
			{
				// With no UI selection, the focused level is selected again. With a selection, the
				// matching crossroad becomes focused and the view scrolls to it.
				var selectedLink = UI.selected;

				if (!selectedLink)
				{
					if (m_focusedLevel != null)
					{
						m_focusedLevel.level.Select();
					}
				}
				else
				{
					var mapLevel = m_level.levels.FirstOrDefault(ml => ml.selectable == selectedLink);

					if (mapLevel)
					{
						if (m_focusedLevel == null || m_focusedLevel.level != mapLevel)
						{
							var r = m_crossroads.Values.FirstOrDefault(cr => cr.level == mapLevel);

							if (r != null)
							{
								SetFocusedLevel(r);

								m_autoscroll.ClearScrollPoints();
								m_autoscroll.AddScrollPoint(mapLevel.transform, SCROLL_TO_LEVEL_DURATION);
							}
						}
					}
				}
			}

			// Non-owners return here before any movement code, so hero motion comes only from
			// network updates.
			if (App.isCoop && !m_owner)
			{
				if (!m_heroNetViewAdded)
				{
					m_heroNetViewAdded = App.coop.AddNetView_Transform("hero", m_hero, 5f);

					if (m_heroNetViewAdded)
					{
						// Once the net view exists, it asks the master for the hero position; the
						// answer arrives as Map_SetHeroPos.
						App.coop.SendMap_GetHeroPos();
					}
				}

				if (!App.server.inGame && !m_level.ready)
				{
					m_level.ready = true;
				}

				return;
			}

			// At most one mover runs per frame, and a road path takes precedence over a ship path.
			if (m_currentPath != null)
			{
				MoveAlongPath();
			}
			else if (m_shipPath != null)
			{
				MoveAlongShipPath(dt);
			}
		}

		private void OnDestroy()
		{
			if (App.isCoop)
			{
				App.coop.onMapEvent -= OnMultiplayerEvent;
			}
		}

		#endregion

		#region MULTIPLAYER

		/// <summary>
		/// Handles map events sent by the other side of a co-op session, applying the owner's hero
		/// position, focus, treasure reveals and encounter launches locally.
		/// </summary>
		private void OnMultiplayerEvent(PUNServer.Event e)
		{
			switch ((Coop.Events)e.eventCode)
			{
				case Coop.Events.Map_GetHeroPos:
					{
						// Replies only to the sender with the local hero position.
						App.coop.SendMap_SetHeroPos(new Position(m_hero.transform.localPosition), e.senderID);
						break;
					}

				case Coop.Events.Map_SetHeroPos:
					{
						var pos = (Position)e.obj;

						m_hero.transform.localPosition = pos.asVector;
						m_level.ready = true;

						ScrollToHero(true);

						// After a jump to the received position, the camera keeps following the
						// networked hero.
						m_autoscroll.Follow(m_hero.transform, _CameraFollowDamping);

                        break;
					}

				case Coop.Events.Map_SetFocusedLevel:
					{
						string levelUID = (string)e.obj;

						var cr = m_crossroads.Values.FirstOrDefault(x => x.level.uid == levelUID);

						if (cr != null)
						{
							SetFocusedLevel(cr);
						}

						break;
					}

				case Coop.Events.Map_OpenTreasure:
					{
						// Reads the level ID first, then the uid of the map level to reveal.
						var stream = new ByteStreamBuffer(e.bytes);

						var levelID = stream.ReadString();
						var levelUID = stream.ReadString();

						var mapLevel = m_level.levels.FirstOrDefault(ml => ml.uid == levelUID);

						if (mapLevel)
						{
							mapLevel.Init(null, m_owner);
							mapLevel.SetLevelID(levelID);
							mapLevel.SetOpen();
							mapLevel.Select();
							mapLevel.ShowOpenEffect();

							var cr = m_crossroads.Values.FirstOrDefault(x => x.level == mapLevel);

							if (cr != null)
							{
								SetFocusedLevel(cr);
							}
						}

						break;
					}

				case Coop.Events.Map_LoadEncounter:
					{
						// The level is marked not ready before the encounter UI appears.
						App.coop.SetReadyToLoadLevel(false);

						var levelID = (string)e.obj;

						LaunchEncounterEvent(levelID);

						break;
					}
			}
		}

		#endregion

		/// <summary>
		/// Moves the ship, faces it along its direction, and on arrival sets the current crossroad
		/// and stops camera following.
		/// </summary>
		private void MoveAlongShipPath(float dt)
		{
			m_shipPath.Move(dt);

			m_hero.transform.position = m_shipPath.currentPos;

			SetHeroRot(m_shipPath.dir);

			if (!m_shipPath.arrived)
			{
				return;
			}

			m_currentCrossroad = m_shipPath.destination;
			m_shipPath = null;
			m_autoscroll.StopFollowing();
		}

		/// <summary>
		/// Keeps the hero on the road mover. On arrival it stops if no roads remain or if the
		/// reached level blocks passing until completed; otherwise it continues onto the next road,
		/// reset from the reached crossroad.
		/// </summary>
		private void MoveAlongPath()
		{
			m_hero.transform.position = m_currentPath.onRoad.position;

			if (!m_currentPath.onRoad.arrived)
			{
				return;
			}

			var reachedCrossroad = m_currentPath.onRoad.currentDestination;

			if (m_currentPath.path.Count == 0 ||
				(reachedCrossroad.level.completeToPassOn && !App.game.gameVariables.IsLevelCompleted(reachedCrossroad.levelID)))
			{
				m_currentCrossroad = reachedCrossroad;
				m_currentPath = null;
				m_autoscroll.StopFollowing();
				return;
			}

			m_currentPath.onRoad = m_currentPath.path[0];
			m_currentPath.path.RemoveAt(0);

			m_currentPath.onRoad.Reset(reachedCrossroad);

			SetHeroRot(reachedCrossroad, m_currentPath.onRoad.currentDestination);
		}

		/// <summary>
		/// Routes from the current road's destination while moving, or from the current crossroad
		/// while standing, and does nothing if neither exists.
		/// </summary>
		private void MoveToCrossroad(Crossroad target)
		{
			Crossroad cr;

			if (m_currentPath != null)
			{
				cr = m_currentPath.onRoad.currentDestination;
			}
			else if (m_currentCrossroad != null)
			{
				cr = m_currentCrossroad;
			}
			else
			{
				return;
			}

			if (m_hasShip)
			{
				// A ship ignores roads and starts a straight path from its current position.
				m_shipPath = new ShipPath(m_hero.transform.position, target, GlobalParams.wordlMap.shipSpeed);
				m_autoscroll.Follow(m_hero.transform, _CameraFollowDamping);
				return;
			}

			var path = Dijkstra(m_crossroads.Values.ToList(), cr, target);

			if (path == null || path.Count == 0)
			{
				return;
			}

			// When starting at an uncompleted blocker, leaving is allowed only if the path
			// contains another level that is completed or has a save. Failing that, the target
			// must lead to such a level without crossing another blocker.
			if (cr.level.completeToPassOn && !App.game.gameVariables.IsLevelCompleted(cr.levelID))
			{
				var gameVariables = App.game.gameVariables;

				var canPass = false;

				foreach (var r in path)
				{
					var levelID = r.crossroad1.levelID;

					if (levelID != cr.levelID)
					{
						if (gameVariables.IsLevelCompleted(levelID) || App.game.HasLocationSave(levelID))
						{
							canPass = true;
							break;
						}
					}

					levelID = r.crossroad2.levelID;
					if (levelID != cr.levelID)
					{
						if (gameVariables.IsLevelCompleted(levelID) || App.game.HasLocationSave(levelID))
						{
							canPass = true;
							break;
						}
					}
				}

				if (!canPass)
				{
					var seenLevels = new HashSet<string>();

					seenLevels.Add(cr.levelID);

					System.Func<Crossroad, bool> canReachPlayed = null;

					// A recursive depth-first search sharing seenLevels. It returns true at a
					// completed or saved level, stops at a blocker, and otherwise tries both ends
					// of every road.
					canReachPlayed = ((fromCr) => 
					{
						var levelID = fromCr.levelID;

						if (seenLevels.Contains(levelID))
						{
							return false;
						}

						seenLevels.Add(levelID);

						if (gameVariables.IsLevelCompleted(levelID) || App.game.HasLocationSave(levelID))
						{
							return true;
						}

						if (fromCr.level.completeToPassOn)
						{
							return false;
						}

						foreach(var r in fromCr.roads)
						{
							if (canReachPlayed(r.crossroad1) || canReachPlayed(r.crossroad2))
							{
								return true;
							}
						}

						return false;
					});

					if (!canReachPlayed(target))
					{
						return;
					}
				}
			}

			SetFocusedLevel(target);

			// When already moving, the current road is placed first and is not reset. The hero
			// finishes it, since the route was computed from its destination.
			if (m_currentPath != null)
			{
				path.Insert(0, m_currentPath.onRoad);
			}

			var newPath = new Path();

			newPath.path = path;
			newPath.onRoad = path[0];
			newPath.path.RemoveAt(0);

			if (m_currentPath == null)
			{
				newPath.onRoad.Reset(cr);
			}

			if (m_currentPath == null) // if not on road
			{
				SetHeroRot(cr, newPath.onRoad.currentDestination);
			}

			m_currentPath = newPath;
			m_autoscroll.Follow(m_hero.transform, _CameraFollowDamping);
		}

		/// <summary>
		/// Runs for every road's MapRoad when a curve point is reached. It may stop the hero on a
		/// proxy road or start a random road event.
		/// </summary>
		private void Road_onUnexpectedPoint(BansheeGz.BGSpline.Curve.BGCurvePointI point, int pointIndex)
		{
			if (point == null)
			{
				return;
			}

			if (m_currentPath == null)
			{
				return;
			}

			if (m_currentPath.onRoad is ProxyRoad)
			{
				// If is proxy road it means that player alredy went through unexpected point
				// so we wont to stop him when he will be in this point
				var proxyRoad = (m_currentPath.onRoad as ProxyRoad);

				// he should must stay
				var oneMorePoints = (m_currentPath.path.Count > 0);

				// And this is currentDestination
				var inDestinationPoint = (proxyRoad.currentDestinationPoint == pointIndex);

				// The hero stops only on the last road of the path, at the proxy's destination
				// point.
				if (oneMorePoints == false && inDestinationPoint)
				{
					// so stop it!
					m_currentPath.onRoad.Stop();
				}

				return;
			}

			var roadPoint = GetRoadPoint(point);

			if (!roadPoint)
			{
				return;
			}

			// Unless the point is forced, an event needs this visit's roll to have succeeded and
			// the counter to be at zero or below.
			if (!forceRoadEvents && !roadPoint.force)
			{
				if (!m_roadPointsAllowed)
				{
					return;
				}

				if (m_mapParams.roadEvents.levelsToNextEvent > 0)
				{
					return;
				}
			}

			// Every road shares this handler, so points from curves other than the one being
			// travelled are ignored.
			if (m_currentPath.onRoad.mapRoad.curve != point.Curve)
			{
				return;
			}

			// A point that already has a crossroad, such as a revealed treasure, triggers nothing.
			if (roadPoint.mapLevel)
			{
				var cr = m_crossroads.Values.FirstOrDefault(c => c.level == roadPoint.mapLevel);

				if (cr != null)
				{
					return;
				}
			}

			// Picks one set bit of the point's type mask at random. For example, a mask of 3 gives
			// bits [0, 1], and the event type is 1 or 2.
			var bits = pellavel.math.Bits.GetBitIndices((int)roadPoint.pointType);
			var bitIndex = bits[pellavel.math.Random.Default.Next(bits.Length)];
			var eventType = (MapRoadPoint.PointType)(1 << bitIndex);

			if (eventType == MapRoadPoint.PointType.Treasure && !roadPoint.mapLevel)
			{
				return;
			}

			switch (eventType)
			{
				case MapRoadPoint.PointType.Encounter:
					{
						if (!forceRoadEncounterEvents && !roadPoint.force)
						{
							if (!pellavel.math.Random.Default.NextProbability(GlobalParams.wordlMap.encounterProb))
							{
								return;
							}
						}
						break;
					}
				case MapRoadPoint.PointType.Treasure:
					{
						if (!forceRoadTreasureEvents && !roadPoint.force)
						{
							if (!pellavel.math.Random.Default.NextProbability(GlobalParams.wordlMap.treasureProb))
							{
								return;
							}
						}
						break;
					}
			}

			var onlyOnce = false;
			var locations = null as List<string>;

			// A point's own scene list is filtered to scenes that exist, and picks from it can be
			// marked play-once.
			if (roadPoint.scenes != null && roadPoint.scenes.Length > 0)
			{
				locations = new List<string>(roadPoint.scenes);

				var sceneList = pellavel.unity.SceneHelper.GetAllScenes();

				locations.RemoveAll((s) =>
				{
					return !sceneList.Contains(s);
				});

				onlyOnce = true;
			}

			if (locations == null || locations.Count == 0)
			{
				// Falls back to the road level table for the hero's level (100 when forced) and
				// the point's chapter.
				locations = m_level.roadLevels.GetLevelsForHero(forceRoadEvents ? 100 : App.game.firstHero.level, roadPoint.chapter);
				onlyOnce = false;
			}

			List<string> played;

			switch (eventType)
			{
				case MapRoadPoint.PointType.Encounter:
					{
						played = m_mapParams.playedRobbery;

						locations.RemoveAll((sceneName) =>
						{
							return !Game.IsRoadEncounter(sceneName);
						});

						// If every encounter has been played, the full list stays, so encounters
						// can repeat.
						var hasUnplayed = locations.Any(s => !played.Contains(s));

						if (hasUnplayed)
						{
							locations.RemoveAll((s) =>
							{
								return played.Contains(s);
							});
						}

						break;
					}

				case MapRoadPoint.PointType.Treasure:
					{
						played = m_mapParams.playedTreasure;

						locations.RemoveAll((sceneName) =>
						{
							return !Game.IsRoadTreasure(sceneName) || played.Contains(sceneName);
						});
						break;
					}

				// Types other than Encounter and Treasure start nothing.
				default:
					return;
			}

			locations.RemoveAll((s) =>
			{
				return m_mapParams.playedOnlyOnce.Contains(s);
			});

			if (locations.Count == 0)
			{
				return;
			}

			GenerateNextRoadEvent();

			// Records the point on the current road, then stops the hero and clears the path so
			// movement ends here.
			var rp = new MapParams.RoadPoint();

			rp.pointIndex = pointIndex;
			rp.level1 = m_currentPath.onRoad.crossroad1.levelID;
			rp.level2 = m_currentPath.onRoad.crossroad2.levelID;

			var onRoad = m_currentPath.onRoad;
			m_currentPath.onRoad.Stop();
			m_currentPath = null;

			var levelID = locations[pellavel.math.Random.Default.Next(locations.Count)];
			played.Add(levelID);

			if (roadPoint.playOnce && onlyOnce)
			{
				m_mapParams.playedOnlyOnce.Add(levelID);
			}

			switch (eventType)
			{
				case MapRoadPoint.PointType.Encounter:
					{
						// Saved so that returning from the encounter puts the hero back on this
						// point.
						m_mapParams.onRoadPoint = rp;

						if (App.isCoop)
						{
							App.coop.SendMap_LoadEncounter(levelID);
						}

						LaunchEncounterEvent(levelID);

						break;
					}

				case MapRoadPoint.PointType.Treasure:
					{
						roadPoint.mapLevel.Init(OnLevelPressed, m_owner);
						roadPoint.mapLevel.SetLevelID(levelID);
						roadPoint.mapLevel.SetOpen();
						roadPoint.mapLevel.Select();

						if (App.isCoop)
						{
							App.coop.SendMap_OpenTreasure(levelID, roadPoint.mapLevel.uid);
						}

						// The revealed treasure becomes a crossroad at this point, and its entry
						// is kept in roadLevels until the level is entered.
						m_currentCrossroad = AddRoadPointCrossroad(roadPoint.mapLevel, onRoad, rp.pointIndex);
						SetFocusedLevel(m_currentCrossroad);

						roadPoint.mapLevel.ShowOpenEffect();

						rp.levelID = levelID;
						m_mapParams.roadLevels.Add(rp);
						break;
					}
			}
		}

		private void LaunchEncounterEvent(string levelID)
		{
			m_roadEventScene = levelID;
			_EncounterUI.SetActive(true);
			m_blockInteraction = true;
		}

		/// <summary>
		/// Creates a crossroad for mapLevel, stored under its level ID, and links it with two proxy
		/// edges, one to each end of the road. The original road stays in the graph.
		/// </summary>
		private Crossroad AddRoadPointCrossroad(MapLevel mapLevel, Road road, int pointIndex)
		{
			var newCr = new Crossroad(mapLevel);
			m_crossroads[mapLevel.levelID] = newCr;

			// Each proxy is added to both of its crossroads' road lists so Dijkstra can cross it
			// either way.
			var proxyRoad = new ProxyRoad(road, newCr, pointIndex, road.crossroad1, -1);
			proxyRoad.crossroad1.roads.Add(proxyRoad);
			proxyRoad.crossroad2.roads.Add(proxyRoad);

			proxyRoad = new ProxyRoad(road, newCr, pointIndex, road.crossroad2, -1);
			proxyRoad.crossroad1.roads.Add(proxyRoad);
			proxyRoad.crossroad2.roads.Add(proxyRoad);

			return newCr;
		}

		private void GenerateNextRoadEvent()
		{
			m_mapParams.roadEvents.levelsToNextEvent = 1;
		}

		private void SetHeroRot(Crossroad from, Crossroad to)
		{
			var dir = Helpers.GetDir3
				(
				from.level.transform.position,
				to.level.transform.position
				);

			SetHeroRot(dir);
		}

		/// <summary>
		/// Faces the hero right (0 degrees) when moving toward +x, and otherwise turns it 180
		/// degrees around the up axis.
		/// </summary>
		private void SetHeroRot(Vector3 dir)
		{
			m_hero.transform.rotation = Quaternion.AngleAxis(dir.x > 0 ? 0 : 180, Vector3.up);
		}

		private void OnTouch(int fingerId, pellavel.ui.Touch.Phase phase, Vector2 position, float deltaTime)
		{
			switch(phase)
			{
				case pellavel.ui.Touch.Phase.Begin:
					{
						m_cameraMoveData.cameraStartPos = m_camera.transform.position;
						m_cameraMoveData.startPos = position;
						break;
					}

				case pellavel.ui.Touch.Phase.Move:
				case pellavel.ui.Touch.Phase.End:
					{
						MoveCamera(position);
						break;
					}
			}
		}

		/// <summary>
		/// The drag distance in screen units, scaled by 0.1, moves the camera on x and z. Dragging
		/// 100 units left gives dPos.x = 10, so the camera moves +10 on x.
		/// </summary>
		private void MoveCamera(Vector2 touchPos)
		{
			var dPos = (m_cameraMoveData.startPos - touchPos) * 0.1f;

			var camPos = m_cameraMoveData.cameraStartPos + new Vector3(dPos.x, 0, dPos.y);

			SetCameraPos(camPos);
		}

		private void SetCameraPos(Vector3 pos)
		{
			m_camera.transform.position = pos;
		}

		/// <summary>
		/// Pressing the level the hero already stands on, while not moving, loads it. Pressing
		/// another selectable crossroad starts moving there.
		/// </summary>
		private void OnLevelPressed(string levelID)
		{
			if (!m_owner)
			{
				return;
			}

			if (m_blockInteraction)
			{
				return;
			}

			if (Game.IsStrangeWoodLevel(levelID) && !App.isStrangeWoodBought)
			{
				m_level.mapHUD.ShowBuyStrangeWoodWindow();
				return;
			}

			if (string.IsNullOrEmpty(levelID))
			{
				return;
			}

			if (m_currentPath == null && m_shipPath == null && m_currentCrossroad != null && m_currentCrossroad.levelID == levelID)
			{
				LoadLevel(levelID);
				return;
			}

			Crossroad cr;
			if (!m_crossroads.TryGetValue(levelID, out cr) || cr.level.notSelectable)
			{
				return;
			}

			// The same crossroad is ignored unless the ship is under way.
			if (m_currentCrossroad == cr && m_shipPath == null)
			{
				return;
			}

			MoveToCrossroad(cr);
		}

		/// <summary>
		/// A treasure level leaves roadLevels and becomes onRoadPoint, so the hero returns to its
		/// road point. Other levels are marked Played and decrement the event counter, which may go
		/// below zero and still permits events.
		/// </summary>
		private void LoadLevel(string levelID)
		{
			// This can be a treasure level
			var rp = m_mapParams.roadLevels.FirstOrDefault(l => l.levelID == levelID);
			if (rp != null)
			{
				m_mapParams.roadLevels.Remove(rp);
				m_mapParams.onRoadPoint = rp;
			}
			else
			{
				m_mapParams.GetLevelState(levelID).state = LevelState.Played;

				m_mapParams.roadEvents.levelsToNextEvent--;
			}

			m_mapParams.currentLevel = levelID;
			// Saved before switching scenes, because this is the only place map progress is
			// written.
			App.CurrentSave_SaveCustomData<MapParams>("world_map", m_mapParams);

			switch(levelID)
            {
				case "level_camp":
					{
						App.LoadCamp(false);
						break;
					}
				case "level_c2_tavern_out":
					{
						App.LoadTavern(false);
						break;
					}
				case "level_c3_bandits_camp":
                    {
						App.LoadSwamp(false);
						break;
                    }
				default:
					{
						App.LoadLevel(levelID);
						break;
					}
			}
		}

		/// <summary>
		/// Ignores null. The owner also sends the focused level's uid to the other co-op players.
		/// </summary>
		private void SetFocusedLevel(Crossroad newLevel)
		{
			if (newLevel == null)
			{
				return;
			}

			m_focusedLevel = newLevel;
			m_focusedLevel.level.Select();

			if (App.isCoop && m_owner)
			{
				App.coop.SendMap_SetFocusedLevel(newLevel.level.uid);
			}
		}

		/// <summary>
		/// Queues a scroll point on the hero and, by default, jumps there at once.
		/// </summary>
		private void ScrollToHero(bool immediately = true, float scrollTime = 0f)
        {
			m_autoscroll.AddScrollPoint(m_hero.transform, scrollTime);
			if (immediately)
			{
				m_autoscroll.ScrollImmediately();
			}
		}
		
		/// <summary>
		/// Each call creates a new GameObject with a MapLevel set up as a dummy.
		/// </summary>
		private MapLevel CreateEncounterDummyMapLevel()
		{
			var go = new GameObject("encounterDummyMapLevel");
			var ml = go.AddComponent<MapLevel>();
			ml.InitDummy();

			return ml;
		}

		/// <summary>
		/// Looks for a road between the two levels, starting from either level's crossroad. In
		/// Init, real roads are added before any proxy, so a search between two ordinary levels
		/// finds the real road first.
		/// </summary>
		private Road GetRoad(string level1, string level2)
		{
			Crossroad cr;

			if (m_crossroads.TryGetValue(level1, out cr))
			{
				var road = GetRoad(cr, level2);

				if (road != null)
				{
					return road;
				}
			}
			
			if (m_crossroads.TryGetValue(level2, out cr))
			{
				var road = GetRoad(cr, level1);

				if (road != null)
				{
					return road;
				}
			}

			return null;
		}

		private Road GetRoad(Crossroad cr, string toLevel)
		{
			return cr.roads.FirstOrDefault(r => r.crossroad1.levelID == toLevel || r.crossroad2.levelID == toLevel);
		}

		/// <summary>
		/// Reads the "roadPoint" GameObject field of a curve point. Returns null if the curve lacks
		/// that field, the field is empty, or the object has no MapRoadPoint.
		/// </summary>
		private MapRoadPoint GetRoadPoint(BansheeGz.BGSpline.Curve.BGCurvePointI point)
		{
			if (point == null)
			{
				return null;
			}

			if (!point.Curve.HasField(ROAD_POINT_FIELD_NAME))
			{
				return null;
			}

			var rp = point.GetField<GameObject>(ROAD_POINT_FIELD_NAME);

			if (!rp)
			{
				return null;
			}

			return rp.GetComponent<MapRoadPoint>();
		}

		/// <summary>
		/// A linear scan for the smallest distance. It returns null when every remaining node still
		/// has float.MaxValue, meaning the rest are unreachable.
		/// </summary>
		private Crossroad GetMin(HashSet<Crossroad> Q, Dictionary<Crossroad, float> dist)
		{
			float min = float.MaxValue;
			Crossroad mcr = null;

			foreach (var cr in Q)
			{
				if (dist[cr] < min)
				{
					min = dist[cr];
					mcr = cr;
				}
			}

			return mcr;
		}

		/// <summary>
		/// Dijkstra with a linear minimum scan. It returns as soon as the target is chosen, and
		/// returns null when the target is unreachable.
		/// </summary>
		private List<Road> Dijkstra(List<Crossroad> graph, Crossroad source, Crossroad target)
		{
			var Q = new HashSet<Crossroad>();
			var dist = new Dictionary<Crossroad, float>();
			var prev = new Dictionary<Crossroad, Road>();

			foreach (var v in graph)
			{
				dist[v] = float.MaxValue;
				Q.Add(v);
			}

			dist[source] = 0;

			while (Q.Count != 0)
			{
				var u = GetMin(Q, dist);

				if (u == null)
				{
					return null;
				}

				if (u == target)
				{
					return BuildPath(target, prev);
				}

				Q.Remove(u);

				var d = dist[u];
				foreach (var roadToV in u.roads)
				{
					var alt = d + roadToV.distance;
					var v = (roadToV.crossroad1 == u) ? roadToV.crossroad2 : roadToV.crossroad1;
					if (alt < dist[v])
					{
						dist[v] = alt;
						prev[v] = roadToV;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Walks prev back from the target, adding each road at the front, until it reaches the
		/// source, which has no entry. If the source is the target, the list is empty.
		/// </summary>
		private List<Road> BuildPath(Crossroad u, Dictionary<Crossroad, Road> prev)
		{
			var path = new List<Road>();

			while (true)
			{
				Road road;

				if (!prev.TryGetValue(u, out road))
				{
					return path;
				}

				path.Insert(0, road);

				u = (u == road.crossroad1) ? road.crossroad2 : road.crossroad1;
			}
		}

		/// <summary>
		/// Logs with the prefix "ui.Map.&lt;func&gt;:".
		/// </summary>
		private void Error(string func, string error)
		{
			LOG.Error("ui.Map." + func + ":" + error);
		}

		/// <summary>
		/// A new square RGBA32 texture of MASK_SIZE pixels, without mipmaps.
		/// </summary>
		private Texture2D GetMask()
		{
			return new Texture2D(MASK_SIZE, MASK_SIZE, TEXTURE_FORMAT, false);
		}

		/// <summary>
		/// Builds a fog mask that starts fully opaque. Each open level's hole texture is multiplied
		/// into it at the level's map position. The mask becomes the darkness sprite and is blended
		/// into every plane's splat map.
		/// </summary>
		private void BuildMap()
		{
			var mask = GetMask();
			var ma = mask.GetRawTextureData<byte>();

			// set max alpha (255)
			for (int i = 0; i < ma.Length; i++)
			{
				ma[i] = 255;
			}

			// copy hole textures to mask
			var copyAll = false;
			var holePixels = new Dictionary<Texture2D, NativeArray<byte>>();
			foreach (var mapLevel in m_level.levels)
			{
				if (App.game.gameVariables.IsLevelOpen(mapLevel.levelID) || copyAll)
				{
					var hole = mapLevel.hole;

					if (hole)
					{
						if (hole.format != TEXTURE_FORMAT)
						{
							Error("BuildMap", "invalid hole " + hole.name +
								" format " + hole.format + ". expected " + TEXTURE_FORMAT);
							continue;
						}

						var ray = new Ray(mapLevel.transform.position + Vector3.up * 100f, Vector3.down);
						RaycastHit hit;

						if (m_level.mapCollider.Raycast(ray, out hit, 1000f))
						{
							// The level's UV hit is centred under the hole. For a UV x of 0.5 and
							// a hole 128 wide: (int)(1023*0.5) - 64 = 511 - 64 = 447.
							int posX = (int)((MASK_SIZE - 1) * hit.textureCoord.x) - hole.width / 2;
							int posY = (int)((MASK_SIZE - 1) * hit.textureCoord.y) - hole.height / 2;

							NativeArray<byte> ha;
							// Raw data is fetched once per hole texture and reused for levels that
							// share it.
							if (!holePixels.TryGetValue(hole, out ha))
							{
								ha = hole.GetRawTextureData<byte>();
								holePixels.Add(hole, ha);
							}

							CopyPixels32(ma, MASK_SIZE, new Rect(posX, posY, hole.width, hole.height), ha);
						}
					}
				}
			}
			holePixels.ForEach(x => Dispose(x.Value));
			holePixels.Clear();
			
			// apply to dark material
			m_level.darkness.sprite = Sprite.Create(mask, new Rect(0, 0, MASK_SIZE, MASK_SIZE), Vector2.zero);
			m_level.darkness.gameObject.SetActive(true);

			// add mask to planes splat map
			foreach (var mapPlane in m_level.mapPlanes)
			{
				if (mapPlane)
				{
					// Works on a copy so the plane's original material is not changed.
					var mat = new Material(mapPlane.material);
					
					var map = mat.GetTexture("_SplatMap01") as Texture2D;

					if (map)
					{
						if (map.width != MASK_SIZE || map.height != MASK_SIZE)
						{
							Error("BuildMap", "invalid splat map size w=" + map.width + " h=" + map.height +
								" expected (" + MASK_SIZE + ";" + MASK_SIZE + ")");
							continue;
						}

						if (map.format != TEXTURE_FORMAT)
						{
							Error("BuildMap", "invalid splat map format " + map.format + ". expected " + TEXTURE_FORMAT);
							continue;
						}

						var ma2 = map.GetRawTextureData<byte>();
						var length = ma2.Length;

						// The raw data must hold a full RGBA image of MASK_SIZE squared pixels.
						if (length < MASK_SIZE * MASK_SIZE * 4)
						{
							Error("BuildMap", "splat map not readable");
							continue;
						}

						var splat = GetMask();
						var sa = splat.GetRawTextureData<byte>();

						// Copies the splat map, moves G into R, then writes back the part of G
						// that the fog reveals.
						sa.CopyFrom(ma2);
						ClearSplatChannel32(sa, MASK_SIZE);
						CopySplatChannel32(sa, ma, ma2, MASK_SIZE);

						splat.Apply();
						mat.SetTexture("_SplatMap01", splat);
						mapPlane.material = mat;
						Dispose(ma2);
						Dispose(sa);
					}
				}
			}
			mask.Apply();
			Dispose(ma);
		}

		/// <summary>
		/// For each pixel, adds the G byte into R and zeroes G. For example, R=100 and G=50 become
		/// R=150 and G=0.
		/// </summary>
		private void ClearSplatChannel32(NativeArray<byte> splat, int size)
        {
			for (int s = 0, e = size * size * 4; s < e; s+=4)
            {
				splat[s] += splat[s + 1];
				splat[s + 1] = 0;
			}
		}

		/// <summary>
		/// Sets G to the original G scaled by visibility, (255 - mask alpha)/255, and subtracts the
		/// same amount from R. Where the mask alpha is 0, the original R and G return; where it is
		/// 255, G stays 0 and R keeps R+G.
		/// </summary>
		private void CopySplatChannel32(NativeArray<byte> dest, NativeArray<byte> mask,
			NativeArray<byte> source, int size)
		{
			const int ALPHA_BYTE = 3;
			const int G_BYTE = 1;

			int i = 0;
			int ig = G_BYTE;
			int ia = ALPHA_BYTE;
			int L = size * size * 4;
			for (; i < L; i += 4)
			{
				float uvalpha = (float)(255 - mask[ia]) / 255f;
				var g = (byte)((float)source[ig] * uvalpha);
				dest[i] -= g;
				dest[i + G_BYTE] = g;
				ia += 4;
				ig += 4;
			}
		}

		private const TextureFormat TEXTURE_FORMAT = TextureFormat.RGBA32;

		private const int ALPHA_BYTE = 3;

		private const int R_BYTE = 0;
		
		private const int MASK_SIZE = 1024;

		/// <summary>
		/// Multiplies the destination alpha by the source alpha over destRect, clipped to the
		/// destination square. Clipping on the left or bottom skips the matching source columns or
		/// rows. For example, px = -10 skips the first 10 source pixels and narrows the width by
		/// 10.
		/// </summary>
		private void CopyPixels32(NativeArray<byte> dest, int destSize, Rect destRect, NativeArray<byte> source)
		{
			int srcW = Mathf.FloorToInt(destRect.width);
			int srcH = Mathf.FloorToInt(destRect.height);
			int px = Mathf.FloorToInt(destRect.x);
			int py = Mathf.FloorToInt(destRect.y);

			if (px >= destSize || py >= destSize || px + srcW <= 0 || py + srcH <= 0)
			{
				return;
			}

			int srcStride = srcW * 4;
			int destStride = destSize * 4;

			var deltaY = 0;
			var deltaX = 0;

			if (px + srcW > destSize)
            {
				srcW = destSize - px;
            }
			if (py + srcH > destSize)
            {
				srcH = destSize - py;
            }

			if (py < 0)
			{
				deltaY = -py;
				srcH += py;
				py = 0;
            }
			if(px < 0)
            {
				deltaX = -px;
				srcW += px;
				px = 0;
            }

			// From here on, x offsets and widths are in bytes (4 per pixel).
			px *= 4;
			srcW *= 4;
			deltaX *= 4;

			float sa = 1.0f / 255;

			const int ALPHA_BYTE = 3;

			for (int y = 0, i = py * destStride + px, j = deltaY * srcStride + deltaX; y < srcH; ++y,
			i += destStride, j += srcStride)
			{
				var ia = i + ALPHA_BYTE;
				var ja = j + ALPHA_BYTE;
				var iEnd = i + srcW;
				for (; ia < iEnd;)
				{
					var da = (float)(dest[ia]);
					var alpha = source[ja];
					// Only alpha bytes change. For example, destination 255 with source 128 gives
					// 128, and destination 128 with source 128 gives 64.
					var powAlpha = da * (float)alpha * sa;
					dest[ia] = (byte)powAlpha;

					ia += 4;
					ja += 4;
				}
			}
		}

		private void Dispose<T>(NativeArray<T> array) where T:struct
		{ 
		}
	}
}
