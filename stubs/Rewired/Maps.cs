// Stand-in for Rewired's actions and controller maps (Rewired): which element of a controller drives which action.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Rewired
{
	public class InputAction
	{
		internal InputAction(int id, string name, InputActionType type, string positiveDescriptiveName, string negativeDescriptiveName)
		{
			this.id = id;
			this.name = name;
			this.type = type;
			// The descriptive name is always the action's name in this stub, whereas Rewired gives
			// each action its own descriptive name from the input data.
			descriptiveName = name;
			this.positiveDescriptiveName = positiveDescriptiveName ?? "";
			this.negativeDescriptiveName = negativeDescriptiveName ?? "";
		}

		public int id { get; private set; }
		public string name { get; private set; }
		public InputActionType type { get; private set; }
		internal string descriptiveName { get; private set; }
		public string positiveDescriptiveName { get; private set; }
		public string negativeDescriptiveName { get; private set; }
	}

	public class InputCategory
	{
		internal InputCategory(int id, string name) { this.id = id; this.name = name; }

		internal int id { get; private set; }
		public string name { get; private set; }
	}

	public class InputMapCategory : InputCategory
	{
		internal InputMapCategory(int id, string name, bool userAssignable) : base(id, name) { this.userAssignable = userAssignable; }

		internal bool userAssignable { get; private set; }
	}

	public class InputLayout
	{
		internal InputLayout(int id, string name) { this.id = id; this.name = name; }

		internal int id { get; private set; }
		public string name { get; private set; }
	}

	public struct ControllerTemplateElementTarget { }

	public struct InputActionSourceData
	{
		internal InputActionSourceData(ActionElementMap actionElementMap)
		{
			this.actionElementMap = actionElementMap;
		}

		internal ActionElementMap actionElementMap { get; private set; }
		public Controller controller { get { return actionElementMap.controllerMap.controller; } }
	}

	public class ActionElementMap
	{
		internal ActionElementMap(int actionId, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, Pole axisContribution)
		{
			this.actionId = actionId;
			this.elementType = elementType;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			this.axisContribution = axisContribution;
		}

		public int actionId { get; private set; }
		internal ControllerElementType elementType { get; private set; }
		public int elementIdentifierId { get; private set; }
		internal AxisRange axisRange { get; private set; }
		public Pole axisContribution { get; private set; }
		public ControllerMap controllerMap { get; internal set; }
		public string elementIdentifierName { get { return controllerMap?.controller.GetElement(elementIdentifierId)?.name ?? ""; } }

		// Whether this binding belongs in a field showing the given part of its action (the whole axis, or one of its sides).
		public bool ShowInField(AxisRange fieldAxisRange)
		{
			if (fieldAxisRange == AxisRange.Full)
				return elementType == ControllerElementType.Axis && axisRange == AxisRange.Full;
			if (elementType == ControllerElementType.Axis && axisRange == AxisRange.Full)
				return false;
			return axisContribution == (fieldAxisRange == AxisRange.Positive ? Pole.Positive : Pole.Negative);
		}

		// What this binding adds to its action's value this frame (or the frame before).
		internal float Contribution(bool prev)
		{
			Controller c = controllerMap.controller;
			float sign = axisContribution == Pole.Positive ? 1f : -1f;
			if (elementType == ControllerElementType.Button)
				return c.IsButtonPressed(elementIdentifierId, prev) ? sign : 0f;
			float v = c.GetValue(elementIdentifierId, prev);
			switch (axisRange)
			{
				case AxisRange.Positive: return v > 0f ? v * sign : 0f;
				case AxisRange.Negative: return v < 0f ? -v * sign : 0f;
				default: return v * sign;
			}
		}

		internal bool SameElement(ActionElementMap other)
		{
			if (other.elementIdentifierId != elementIdentifierId) return false;
			if (elementType == ControllerElementType.Button) return true;
			return axisRange == AxisRange.Full || other.axisRange == AxisRange.Full || axisRange == other.axisRange;
		}
	}

	public class ControllerMap
	{
		readonly List<ActionElementMap> m_maps = new List<ActionElementMap>();

		internal ControllerMap(Controller controller, int categoryId, int layoutId)
		{
			this.controller = controller;
			this.categoryId = categoryId;
			this.layoutId = layoutId;
			enabled = true;
		}

		internal Controller controller { get; private set; }
		internal ControllerType controllerType { get { return controller.type; } }
		internal int categoryId { get; private set; }
		internal int layoutId { get; private set; }
		internal bool enabled { get; set; }
		internal IList<ActionElementMap> AllMaps { get { return m_maps.AsReadOnly(); } }

		internal void Add(ActionElementMap map) { map.controllerMap = this; m_maps.Add(map); }
		internal bool Remove(ActionElementMap map) { return m_maps.Remove(map); }
		internal void Replace(ActionElementMap old, ActionElementMap map)
		{
			int i = m_maps.IndexOf(old);
			map.controllerMap = this;
			if (i < 0) m_maps.Add(map);
			else m_maps[i] = map;
		}

		class Data
		{
			public int categoryId, layoutId;
			public bool enabled;
			public List<int[]> elements;
		}

		/// <summary>
		/// This stub writes its own short JSON: the category, the layout, the enabled flag and five
		/// numbers per binding, in the order action, element type, element, axis range and pole.
		/// Only this stub's FromJson reads it back, and Rewired's own JSON for a controller map is
		/// laid out differently.
		/// </summary>
		public string ToJsonString()
		{
			return JsonConvert.SerializeObject(new Data
			{
				categoryId = categoryId, layoutId = layoutId, enabled = enabled,
				elements = m_maps.Select(m => new[] { m.actionId, (int)m.elementType, m.elementIdentifierId, (int)m.axisRange, (int)m.axisContribution }).ToList(),
			});
		}

		internal static ControllerMap FromJson(Controller controller, string json)
		{
			Data d = JsonConvert.DeserializeObject<Data>(json);
			if (d == null) return null;
			ControllerMap map = new ControllerMap(controller, d.categoryId, d.layoutId) { enabled = d.enabled };
			foreach (int[] e in d.elements ?? new List<int[]>())
				if (e.Length == 5 && controller.GetElement(e[2]) != null)
					map.Add(new ActionElementMap(e[0], (ControllerElementType)e[1], e[2], (AxisRange)e[3], (Pole)e[4]));
			return map;
		}
	}

	public class ControllerMapSaveData
	{
		internal ControllerMapSaveData(ControllerMap map) { this.map = map; }

		public ControllerMap map { get; private set; }
		public int categoryId { get { return map.categoryId; } }
		public int layoutId { get { return map.layoutId; } }
		public ControllerType controllerType { get { return map.controllerType; } }
		public string mapTypeString { get { return map.controller.mapTypeString; } }
	}

	public class ControllerMapLayoutManager
	{
		public class RuleSet
		{
			public string tag { get; set; }
			public bool enabled { get; set; }
		}

		// No rule sets: they were part of the editor's input data.
		public List<RuleSet> ruleSets { get; private set; } = new List<RuleSet>();
	}
}
