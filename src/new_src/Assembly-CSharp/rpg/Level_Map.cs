/*
 * Holds the world-map scene's inspector references, such as the camera, scroll view, HUD, darkness
 * images, hero and ship, and on request gathers level nodes and roads from the scene hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using rpg.game;
using rpg.ui;
using UnityEngine.UI;

namespace rpg
{
	public class Level_Map : SceneEditorLoader
	{
		[SerializeField] Transform[] _Levels = null;
		[SerializeField] Transform _Roads = null;

		[SerializeField] Camera _Camera = null;
		[SerializeField] BoxCollider _CameraBounds = null;

		[SerializeField] ScrollRect _MapScrollRect = null;
		[SerializeField] MeshCollider _MapCollider = null;
		[SerializeField] Vector2 _MapCoeff;
		[SerializeField] HUDMap _MapHUD = null;

		[SerializeField] Image _Darkness = null;
		[SerializeField] Image _DarknessOut = null;

		[SerializeField] GameObject _Hero = null;
		[SerializeField] Image _HeroImage = null;
		[SerializeField] GameObject _Ship = null;

		[SerializeField] RawImage[] _MapPlanes = null;

		[SerializeField] MapRoadLevels _RoadLevels = null;

		[SerializeField] Canvas _WorldCanvas = null;

		public bool ready { get; set; }
		public MapLevel[] levels { get; private set; }
		public Camera mapCamera { get { return _Camera; } }
		public Bounds mapCameraBounds { get { return _CameraBounds.bounds; } }

		public HUDMap mapHUD { get { return _MapHUD; } }
		public ScrollRect mapScrollRect { get { return _MapScrollRect; } }
		public MeshCollider mapCollider { get { return _MapCollider; } }

		public Vector2 mapCoeff { get { return _MapCoeff; } }

		public Image darkness { get { return _Darkness; } }
		public Image darknessOut { get { return _DarknessOut; } }

		public GameObject hero { get { return _Hero; } }
		public Image heroImage { get { return _HeroImage; } }
		public GameObject ship { get { return _Ship; } }

		public RawImage[] mapPlanes { get { return _MapPlanes; } }
		public MapRoadLevels roadLevels { get { return _RoadLevels; }}

		public Canvas worldCanvas { get { return _WorldCanvas; } }

		/// <summary>
		/// Must run before levels is read; it collects MapLevel components under each _Levels root
		/// in order, and the parameterless GetComponentsInChildren leaves out inactive objects.
		/// </summary>
		public void Init()
		{
			var lvs = new List<MapLevel>();
			foreach(var l in _Levels)
			{
				lvs.AddRange(l.GetComponentsInChildren<MapLevel>());
			}
			levels = lvs.ToArray();
		}
		/// <summary>
		/// Returns only roads with both level1 and level2 set, building a new array on each call.
		/// </summary>
		public MapRoad[] GetRoads()
		{
			var rs = new List<MapRoad>();
			foreach(var r in _Roads.GetComponentsInChildren<MapRoad>())
			{
				if(r.level1 && r.level2)
				{
					rs.Add(r);
				}
			}
			return rs.ToArray();
		}
		/// <summary>
		/// Also sets each found level's road; a level on several roads appears once per road and
		/// keeps the last road processed.
		/// </summary>
		public MapLevel[] GetRoadLevels()
		{
			var ls = new List<MapLevel>();
			var roads = GetRoads();
			foreach(var road in roads)
			{
				foreach(var p in road.GetComponentsInChildren<MapRoadPoint>())
				{
					if(!p.mapLevel)
					{
						continue;
					}

					p.mapLevel.road = road;

					ls.Add(p.mapLevel);
				}
			}
			return ls.ToArray();
		}
	}
}
