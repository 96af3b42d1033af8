// Stand-in for Rewired's Player (Rewired): a player's controllers and maps, and the values of its actions read through them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		const float ButtonThreshold = 0.5f;
		const float RepeatDelay = 0.5f;
		const float RepeatRate = 8f;

		readonly Dictionary<int, float> m_heldSince = new Dictionary<int, float>();

		internal Player(int id, string name, string descriptiveName)
		{
			this.id = id;
			this.name = name;
			this.descriptiveName = descriptiveName;
			isPlaying = true;
			controllers = new ControllerHelper(this);
		}

		public int id { get; private set; }
		public string name { get; private set; }
		public string descriptiveName { get; private set; }
		public bool isPlaying { get; set; }
		public ControllerHelper controllers { get; private set; }

		// The action's value: what its enabled bindings add up to, within -1..1 (a player not playing is still read: the game
		// watches the single player's submit for couch players joining while it is not playing).
		float Value(int actionId, bool prev)
		{
			float v = 0f;
			foreach (ActionElementMap aem in controllers.ActiveBindings(actionId))
				v += aem.Contribution(prev);
			return Mathf.Clamp(v, -1f, 1f);
		}

		public float GetAxis(int actionId) { return Value(actionId, false); }
		public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) { return new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId)); }

		public bool GetButton(int actionId) { return Value(actionId, false) > ButtonThreshold; }
		public bool GetButtonPrev(int actionId) { return Value(actionId, true) > ButtonThreshold; }
		public bool GetButtonDown(int actionId) { return GetButton(actionId) && !GetButtonPrev(actionId); }
		public bool GetButtonUp(int actionId) { return !GetButton(actionId) && GetButtonPrev(actionId); }
		public bool GetButtonRepeating(int actionId) { return Repeating(actionId, GetButton(actionId), GetButtonDown(actionId)); }

		public bool GetNegativeButton(int actionId) { return Value(actionId, false) < -ButtonThreshold; }
		public bool GetNegativeButtonPrev(int actionId) { return Value(actionId, true) < -ButtonThreshold; }
		public bool GetNegativeButtonDown(int actionId) { return GetNegativeButton(actionId) && !GetNegativeButtonPrev(actionId); }
		public bool GetNegativeButtonUp(int actionId) { return !GetNegativeButton(actionId) && GetNegativeButtonPrev(actionId); }
		public bool GetNegativeButtonRepeating(int actionId) { return Repeating(~actionId, GetNegativeButton(actionId), GetNegativeButtonDown(actionId)); }

		// True on the press, then again every 1/RepeatRate seconds once held for RepeatDelay.
		bool Repeating(int key, bool held, bool down)
		{
			float now = Time.unscaledTime;
			if (!held) { m_heldSince.Remove(key); return false; }
			if (down || !m_heldSince.ContainsKey(key))
			{
				m_heldSince[key] = now;
				return down;
			}
			float t = now - m_heldSince[key] - RepeatDelay;
			float before = t - Time.unscaledDeltaTime;
			if (t < 0f) return false;
			return before < 0f || Mathf.FloorToInt(t * RepeatRate) > Mathf.FloorToInt(before * RepeatRate);
		}

		public IList<InputActionSourceData> GetCurrentInputSources(int actionId)
		{
			return controllers.ActiveBindings(actionId).Where(m => m.Contribution(false) != 0f).Select(m => new InputActionSourceData(m)).ToList();
		}

		public sealed class ControllerHelper
		{
			readonly Player m_player;
			readonly List<Controller> m_controllers = new List<Controller>();
			internal readonly Dictionary<Controller, List<ControllerMap>> m_maps = new Dictionary<Controller, List<ControllerMap>>();

			internal ControllerHelper(Player player)
			{
				m_player = player;
				maps = new MapHelper(this);
			}

			public MapHelper maps { get; private set; }
			public IList<Controller> Controllers { get { return m_controllers.AsReadOnly(); } }
			public int joystickCount { get { return m_controllers.Count(c => c.type == ControllerType.Joystick); } }
			public bool hasKeyboard { get { return m_controllers.Any(c => c.type == ControllerType.Keyboard); } }
			public bool hasMouse { get { return m_controllers.Any(c => c.type == ControllerType.Mouse); } }

			internal IEnumerable<ActionElementMap> ActiveBindings(int actionId)
			{
				foreach (Controller c in m_controllers)
					foreach (ControllerMap map in m_maps[c])
						if (map.enabled)
							foreach (ActionElementMap aem in map.AllMaps)
								if (aem.actionId == actionId) yield return aem;
			}

			// The player's controller of that type that was used last; null when none was used yet.
			public Controller GetLastActiveController(ControllerType controllerType)
			{
				Controller last = null;
				foreach (Controller c in m_controllers)
				{
					if (c.type != controllerType) continue;
					c.Sync();
					if (c.lastActiveTime >= 0f && (last == null || c.lastActiveTime > last.lastActiveTime)) last = c;
				}
				return last;
			}

			public Controller GetController(ControllerType controllerType, int controllerId)
			{
				return m_controllers.FirstOrDefault(c => c.type == controllerType && c.id == controllerId);
			}

			public bool ContainsController(Controller controller) { return controller != null && m_controllers.Contains(controller); }
			public bool ContainsController(ControllerType controllerType, int controllerId) { return GetController(controllerType, controllerId) != null; }

			public void AddController(Controller controller, bool removeFromOtherPlayers)
			{
				if (controller == null || !controller.isConnected || m_controllers.Contains(controller)) return;
				if (removeFromOtherPlayers)
					foreach (Player p in ReInput.players.AllPlayers)
						if (p != m_player) p.controllers.RemoveController(controller);
				m_controllers.Add(controller);
				m_maps[controller] = UserData.DefaultMaps(m_player, controller);
			}

			public void RemoveController(Controller controller)
			{
				if (controller == null || !m_controllers.Remove(controller)) return;
				m_maps.Remove(controller);
			}

			public void ClearControllersOfType(ControllerType controllerType)
			{
				foreach (Controller c in m_controllers.Where(c => c.type == controllerType).ToList())
					RemoveController(c);
			}

			public sealed class MapHelper
			{
				readonly ControllerHelper m_helper;

				internal MapHelper(ControllerHelper helper)
				{
					m_helper = helper;
					layoutManager = new ControllerMapLayoutManager();
				}

				public ControllerMapLayoutManager layoutManager { get; private set; }

				IEnumerable<ControllerMap> All { get { return m_helper.m_controllers.SelectMany(c => m_helper.m_maps[c]); } }

				public IList<ControllerMap> GetMaps(Controller controller)
				{
					List<ControllerMap> maps;
					return controller != null && m_helper.m_maps.TryGetValue(controller, out maps) ? maps.AsReadOnly() : null;
				}

				public ControllerMap GetMap(Controller controller, string categoryName, string layoutName)
				{
					InputMapCategory category = ReInput.mapping.GetMapCategory(categoryName);
					if (controller == null || category == null) return null;
					InputLayout layout = ReInput.mapping.GetLayout(controller.type, layoutName);
					if (layout == null) return null;
					return GetMaps(controller)?.FirstOrDefault(m => m.categoryId == category.id && m.layoutId == layout.id);
				}

				public void SetMapsEnabled(bool state, string categoryName)
				{
					InputMapCategory category = ReInput.mapping.GetMapCategory(categoryName);
					if (category == null) return;
					foreach (ControllerMap map in All)
						if (map.categoryId == category.id) map.enabled = state;
				}

				public void LoadDefaultMaps(ControllerType controllerType)
				{
					foreach (Controller c in m_helper.m_controllers)
						if (c.type == controllerType) m_helper.m_maps[c] = UserData.DefaultMaps(m_helper.m_player, c);
				}

				public ControllerMapSaveData[] GetMapSaveData(ControllerType controllerType, int controllerId, bool userAssignableMapsOnly)
				{
					IList<ControllerMap> maps = GetMaps(m_helper.GetController(controllerType, controllerId));
					if (maps == null) return new ControllerMapSaveData[0];
					return maps.Where(m => !userAssignableMapsOnly || UserData.IsUserAssignable(m.categoryId))
						.Select(m => new ControllerMapSaveData(m)).ToArray();
				}

				public void ClearMapsForController(ControllerType controllerType, int controllerId, bool userAssignableOnly)
				{
					Controller c = m_helper.GetController(controllerType, controllerId);
					if (c == null) return;
					m_helper.m_maps[c].RemoveAll(m => !userAssignableOnly || UserData.IsUserAssignable(m.categoryId));
				}

				// Adds the map read from JSON, in place of the controller's map of the same category and layout.
				public bool AddMapFromJson(ControllerType controllerType, int controllerId, string json)
				{
					Controller c = m_helper.GetController(controllerType, controllerId);
					if (c == null || string.IsNullOrEmpty(json)) return false;
					ControllerMap map;
					try { map = ControllerMap.FromJson(c, json); }
					catch (Newtonsoft.Json.JsonException) { return false; }
					if (map == null) return false;
					List<ControllerMap> maps = m_helper.m_maps[c];
					maps.RemoveAll(m => m.categoryId == map.categoryId && m.layoutId == map.layoutId);
					maps.Add(map);
					return true;
				}

				public int GetElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
				{
					results.Clear();
					IList<ControllerMap> maps = GetMaps(controller);
					if (maps == null) return 0;
					foreach (ControllerMap map in maps)
						if (map.enabled || !skipDisabledMaps)
							results.AddRange(map.AllMaps.Where(m => m.actionId == actionId));
					return results.Count;
				}
			}
		}
	}
}
