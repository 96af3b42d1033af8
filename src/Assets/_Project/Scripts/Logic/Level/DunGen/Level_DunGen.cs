/*
 * Builds a procedurally generated dungeon from a seeded flow, registers the game items placed in
 * it with the current location, and tracks which tiles the heroes have visited. A seed for each
 * random location is kept in level variables, so the same layout is rebuilt until it is deleted or
 * regeneration is requested. Update advances a state machine by one step per frame: generate and
 * collect tiles, create location objects, reparent the instantiated items and start a navmesh
 * bake, then hand behaviour parameters to enemies once the bake ends. In the game state, the first
 * hero's position picks the current tile, which drives a global wall-fade shader vector.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DunGen;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.location;
using pellavel;
using pellavel.math;
using UnityEngine;

namespace rpg
{
	public class Level_DunGen : LevelBase
	{
		[SerializeField]
		DunGen.Graph.DungeonFlow			_DungeonFlow;

		Dungeon								        m_dungeon;
		/// <summary>
		/// Moves forward one state per Update call, and ready is true only once it reaches Game.
		/// </summary>
		State								        m_state;
		/// <summary>
		/// Null until GenerateDungeon loads it from the level variables.
		/// </summary>
		DunGenParams						        m_params;
		GameItemObject						        m_hero;

		public Transform[]					        dunGenStartPoints { get; protected set; }
		public bool							        isObjectsGenerated { get; private set; }
		public System.Collections.ObjectModel.ReadOnlyCollection<Tile>
											        allTiles { get; private set; }

		Tile								        m_currentTile;
		Tile								        m_prevTile;
		/// <summary>
		/// Seconds spent in the current tile, reset to zero on every tile change and read by
		/// SetDungeonWallsShaderParams.
		/// </summary>
		float								        m_wallParamsTime;

		List<Tile>							        m_tiles = new List<Tile>(64);

		/// <summary>
		/// Maps each loid to the Transform its object sat under inside the dungeon. It is filled
		/// during generation, read by SetParents and then set to null, so nothing may write to it
		/// after the BuildNavmesh step.
		/// </summary>
		Dictionary<string, Transform>		        m_parents = new Dictionary<string, Transform>();
		/// <summary>
		/// Keyed by the DungeonGameItemUID id, which is also the value GetLoid hands out as the
		/// loid, so SetEnemyBDParams can look enemies up by their loid.
		/// </summary>
		Dictionary<string, BehaviorDesignerParams.Param[]>
											        m_bdParams = new Dictionary<string, BehaviorDesignerParams.Param[]>();

		public override bool				        ready { get { return m_state == State.Game; } }
		public override Bounds				        mapRenderBounds { get { return m_dungeon.Bounds; } }
		public override bool				        dungeon { get { return true; } }

		/// <summary>
		/// Static, and reset in Init, so tile IDs start again at 1 for each level.
		/// </summary>
		static int							        m_lastTileID = 0;

		const string						        PARAMS_VARIABLE_NAME = "dungenParams";

		[DataContract]
		class DunGenParams
		{
			[DataMember]
			public int						seed;
			[DataMember]
			public HashSet<string>			visitedTiles = new HashSet<string>();
		}

		public class Tile
		{
			public DungeonTile				tile;
			public Bounds					bounds;

			public string					id { get { return tile.id; } }

			/// <summary>
			/// Lets a Tile be tested like a Unity object, as in if (tile); it is true for any
			/// non-null reference.
			/// </summary>
			public static implicit operator bool(Tile r)
			{
				return r != null;
			}
		}

		enum State
		{
			Initial,
			Generate,
			WaitForGeneration,
			BuildNavmesh,
			WaitForNavMesh,
			Game,
		}

		/// <summary>
		/// Pre-increment, so the first call after Init returns "1".
		/// </summary>
		public static string GenerateTileID()
		{
			return (++m_lastTileID).ToString();
		}

		/// <summary>
		/// Keeps the stored seed and makes a new one only when none is stored or
		/// regenerateCurrentLocation is set. Init calls it before GenerateDungeon reads the
		/// parameters.
		/// </summary>
		public static void UpdateGameVariableParams()
		{
			var game = App.game;
			var locationID = game.currentLocationID;
			if (!Game.IsRandomLevel(locationID))
				return;
			var vars = game.gameVariables.GetLevelVariables(locationID);
			var parms = vars.GetVariable<DunGenParams>(PARAMS_VARIABLE_NAME);
			if (parms == null || game.regenerateCurrentLocation)
			{
				parms = new DunGenParams();
				parms.seed = pellavel.math.Random.Default.nextInt;
			}
			vars.SetVariable(PARAMS_VARIABLE_NAME, parms);
		}

		/// <summary>
		/// Once the variable is gone, the next UpdateGameVariableParams for this location draws a
		/// fresh seed.
		/// </summary>
		public static void DeleteGameVariableParams(string locationID)
		{
			if (Game.IsRandomLevel(locationID))
			{
				var vars = App.game.gameVariables.GetLevelVariables(locationID);
				vars.DeleteVariable(PARAMS_VARIABLE_NAME);
			}
		}

		public bool IsTileVisited(Tile tile)
		{
			// A null tile gives false without touching m_params.
			return tile && m_params.visitedTiles.Contains(tile.id);
		}

		public override void Init()
		{
			base.Init();
			UpdateGameVariableParams();
			m_lastTileID = 0;
			// Wraps m_tiles itself, so tiles added later in the Generate step show through
			// allTiles.
			allTiles = new System.Collections.ObjectModel.ReadOnlyCollection<Tile>(m_tiles);
			InitShaders(true, false, App.game.storyComplete);
		}

		protected override void Update()
		{
			base.Update();
			switch(m_state)
			{
				case State.Initial:
					m_state = State.Generate;
					break;

				case State.Generate:
					GenerateDungeon();
					// Behaviour parameters are gathered before any location objects are destroyed.
					CollectBDParams();
					DestroyNonActiveGlobalPropObjects();
					// With a save, items baked into the dungeon are destroyed and only their
					// parents are remembered, not registered as new objects.
					if (App.game.hasCurrentLocationSave)
						DestroyLocationObjects();
					foreach(var tile in m_dungeon.AllTiles)
						{
						// Tiles without a DungeonTile are skipped and can never become current or
						// visited.
						var tileObject = tile.GetComponent<DungeonTile>();
						if (tileObject)
						{
							m_tiles.Add(new Tile{
								tile = tileObject,
								bounds = tile.Placement.Bounds
							});
						}
					}
					m_state = State.WaitForGeneration;
					break;
				
				case State.WaitForGeneration:
					CreateLocationObjects();
					isObjectsGenerated = true;
					m_state = State.BuildNavmesh;
					break;
				
				// SetParents must run before m_parents is cleared, because it moves each
				// instantiated item under the parent remembered for its loid.
				case State.BuildNavmesh:
					InstantiateLocationGameItems();
					SetParents();
					m_parents = null;
					CollectNavMeshSources();
					UpdateNavMeshAsync();
					m_state = State.WaitForNavMesh;
					break;
				
				case State.WaitForNavMesh:
					// Polled every frame until the bake is no longer running.
					if (!onRebakeNavmesh)
					{
						SetEnemyBDParams();
                        InitializeLocationGameItemObjects();
						m_state = State.Game;
					}
					break;
				
				case State.Game:
					UpdateGame();
					break;
			}
		}

		void UpdateGame()
		{
			if (!m_hero)
				m_hero = GameItemObject.GetByLOID(App.game.firstHeroID);
			if (m_hero)
			{
				UpdateCurrentTile(m_hero.transform.position);
			}
		}

		void UpdateCurrentTile(Vector3 heroPos)
		{
			if (!App.game.onLocation)
				return;
			m_wallParamsTime += pellavel.GameTime.gameDeltaTime;
			// Searches only when there is no current tile or the hero has left it. If no tile
			// contains the hero, nothing changes. On entering a first tile A, prev is null and
			// current becomes A, so the check below also sets prev to A.
			if (!(m_currentTile && m_currentTile.bounds.Contains(heroPos)))
			{
				foreach(var tile in m_tiles)
				{
					if (tile.bounds.Contains(heroPos))
					{
						m_prevTile = m_currentTile;
						m_currentTile = tile;
						m_wallParamsTime = 0;
						if (!m_params.visitedTiles.Contains(tile.id))
							m_params.visitedTiles.Add(tile.id);
						break;
					}
				}
				if (!m_prevTile)
					m_prevTile = m_currentTile;
			}
			SetDungeonWallsShaderParams();

			// Other heroes only mark tiles as visited and never change the current tile; with no
			// break here, every tile containing them is marked.
			foreach(var heroInfo in App.game.heroes)
			{
				if (heroInfo.instanceID != m_hero.loid)
				{
					var go = App.game.location.GetObject(heroInfo.instanceID);
					if (go != null)
					{
						var pos = go.transform.position.asVector;
						foreach(var tile in m_tiles)
						{
							if (tile.bounds.Contains(pos))
							{
								if (!m_params.visitedTiles.Contains(tile.id))
									m_params.visitedTiles.Add(tile.id);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For swd seconds after a tile change, alpha rises from the minimum to 1 at the previous
		/// tile's floor z, then falls back to the minimum at the current tile's z. With swd = 1, at
		/// t = 0.5 alpha sits midway up; at t = 1.5 it sits midway down. Lerp clamps t, so after
		/// 2·swd alpha stays at the minimum.
		/// </summary>
		void SetDungeonWallsShaderParams()
		{
			if (!m_currentTile || !m_prevTile)
				return;
			var game = GlobalParams.game;
			float alpha, z;
			var swd = game.dungeonWallAlphaSwitchDuration;
			if (m_wallParamsTime < swd)
			{
				alpha = Mathf.Lerp(game.dungeonWallMinAlpha, 1, m_wallParamsTime / swd);
				z = m_prevTile.bounds.min.z;
			} else
			{
				alpha = Mathf.Lerp(1, game.dungeonWallMinAlpha, (m_wallParamsTime - swd) / swd);
				z = m_currentTile.bounds.min.z;
			}

			// x holds the reciprocal of the maximum distance.
			var p = new Vector4(1.0f / game.dungeonWallMaxAlphaDist, alpha,
				z + game.dungeonWallAlphaZShift, 0);

			Shader.SetGlobalVector("_DungeonWallParams", p);
		}

		void GenerateDungeon()
		{
			var vars = App.game.gameVariables.GetLevelVariables(App.game.currentLocationID);
			m_params = vars.GetVariable<DunGenParams>(PARAMS_VARIABLE_NAME);
			// Exceptions are logged and not rethrown.
			try
			{
				var gen = new DungeonGenerator();
				gen.DungeonFlow = _DungeonFlow;
				gen.Seed = m_params.seed;
				// Turning randomizing off makes the stored seed reproduce the same layout.
				gen.ShouldRandomizeSeed = false;
				LOG.LogF("Generate dungeon with seed={0}", gen.Seed);
				gen.Generate();
				m_dungeon = gen.CurrentDungeon;
				// The start points come from the first tile of the main path.
				var dunGenTile = m_dungeon.MainPathTiles[0].GetComponent<DungeonTile>();
				dunGenStartPoints = dunGenTile.startPoints;
			} catch(Exception ex)
			{
				LOG.Exception("DunGen generation", ex);
			}
		}

		void DestroyNonActiveGlobalPropObjects()
		{
			foreach(var gpo in m_dungeon.transform.GetComponentsInChildren<DunGen.GlobalProp>(true))
			{
				if (!gpo.gameObject.activeSelf)
					pellavel.unity.ObjectHelper.Destroy(gpo);
			}
		}

		void DestroyLocationObjects()
		{
			foreach(var loObj in m_dungeon.transform.GetComponentsInChildren<GameItemObject>(true))
			{
				string loid = null;
				// Every item is destroyed, but a parent is remembered only for items that have a
				// loid.
				if (GetLoid(loObj, out loid))
					m_parents[loid] = loObj.transform.parent;
				pellavel.unity.ObjectHelper.Destroy(loObj);
			}
		}

		void CollectBDParams()
		{
			m_bdParams.Clear();
			foreach(var p in m_dungeon.transform.GetComponentsInChildren<BehaviorDesignerParams>(true))
			{
				var uid = p.GetComponent<DungeonGameItemUID>();
				if (uid && !string.IsNullOrEmpty(uid.id))
				{
					m_bdParams[uid.id] = p.parameters;
				}
			}
		}

		void SetEnemyBDParams()
		{
			foreach(var enemy in m_dungeon.transform.GetComponentsInChildren<Enemy_BD>(true))
			{
				BehaviorDesignerParams.Param[] p;
				if (m_bdParams.TryGetValue(enemy.loid, out p))
				{
					enemy.SetAdditionalBDParams(p);
				}
			}
			m_bdParams.Clear();
		}

		void CreateLocationObjects()
		{
			foreach(var gio in m_dungeon.transform.GetComponentsInChildren<GameItemObject>(true))
			{
				CreateLocationObject(gio);
			}
		}

		class GIO
		{
			public GameItemObject	gio;
			public bool				active;
		}

		/// <summary>
		/// The loid is the id of the DungeonGameItemUID on gio's direct parent. If that parent also
		/// has a DungeonGameItemUIDOverride, its Override runs before the id is read.
		/// </summary>
		bool GetLoid(GameItemObject gio, out string loid)
		{
			loid = null;
			if (!gio)
				return false;
			var parent = gio.transform.parent;
			if (!parent)
				return false;
			var uid = GetDGIUID(gio.transform);
			if (!uid)
			{
				LOG.ErrorF("Level_DunGen: object {0} has no DungeonGameItemUID. location {1}",
					gio.itemID, App.game.currentLocationID);
				return false;
			}
			var over = parent.GetComponent<DungeonGameItemUIDOverride>();
			if (over)
				over.Override();
			loid = uid.id;
			return true;
		}

		/// <summary>
		/// Returns true only when a new runtime object is added. An object the location marks as
		/// deleted is destroyed. For one that already exists, only its parent is remembered. A loid
		/// mismatch, an attached game item or a failed creation is logged and skipped.
		/// </summary>
		bool CreateLocationObject(GameItemObject gio)
		{
			string loid;
			if (!GetLoid(gio, out loid))
				return false;
			var loc = App.game.GetCurrentLocation();
			if (loc.IsDeleted(loid))
			{
				pellavel.unity.ObjectHelper.Destroy(gio);
				return false;
			}
			if (string.IsNullOrEmpty(gio.loid))
			{
				gio.SetLOID(loid);
			}else if (gio.loid != loid)
			{
				LOG.ErrorF("Level_DunGen: object {0} already has loid {1}. new loid {2}. location {3}",
					gio.itemID, gio.loid, loid, App.game.currentLocationID);
				return false;
			}
			var parent = gio.transform.parent;
			if (loc.Exist(loid))
			{
				m_parents[loid] = parent;
				return false;
			}

			if (gio.gameItem)
			{
				LOG.ErrorF("Level_DunGen: object {0} already has game item. location {1}",
					gio.itemID, App.game.currentLocationID);
				return false;
			}
			GameItem gameItem = GameItemManager.CreateGameItem(gio.itemID);
			if (!gameItem)
			{
				LOG.ErrorF("Level_DunGen: unable to create game item {0}. location {1}",
					gio.itemID, App.game.currentLocationID);
				return false;
			}

			LocationObjectParams locObjParams = new LocationObjectParams();

			// Instance parameters come from the parent first. The object's own are used only if
			// the parent gave none, and null is passed if neither did.
			rpg.gameobject.GameItemLocationParams.ApplyGameInstanceParams(parent.gameObject, locObjParams);
			if (locObjParams.paramCount == 0)
			{
				rpg.gameobject.GameItemLocationParams.ApplyGameInstanceParams(gio.gameObject, locObjParams);
				if (locObjParams.paramCount == 0)
					locObjParams = null;
			}

			loc.AddRuntimeObject(gameItem, new Transformation(gio.transform), locObjParams, loid);
			// set state
			if (!gio.gameObject.activeInHierarchy)
				loc.SetObjectState_Active(loid, false);
			m_parents[loid] = parent;
			return true;
		}

		void SetParents()
		{
			// Covers every GameItemObject in the scene. A missing parent is logged unless the
			// object is a DropObject or its itemID contains "grave".
			foreach (var loObj in pellavel.unity.UnityTools.GetAllObjects<GameItemObject>())
			{
				Transform parent;
				if (m_parents.TryGetValue(loObj.loid, out parent))
				{
					loObj.transform.SetParent(parent, true);
				} else if (!(loObj is DropObject) && !loObj.itemID.Contains("grave"))
				{
					LOG.ErrorF("parent not found for LOID={0}  name={1}", loObj.loid, loObj.name);
				}
			}
		}

		DungeonGameItemUID GetDGIUID(Transform t)
		{
			// Returns null for an object with no parent.
			var parent = t.parent;
			if (!parent)
				return null;
			return parent.GetComponent<DungeonGameItemUID>();
		}
	}
}
