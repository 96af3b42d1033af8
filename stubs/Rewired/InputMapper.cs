// Stand-in for Rewired's InputMapper (Rewired): listens on a map's controller for the next element used and binds it to an action.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public class InputMapper
	{
		public enum Status { Idle = 0, Listening = 1 }
		public enum ConflictResponse { Cancel = 0, Replace = 1, Add = 2, Ignore = 3 }

		const float AxisActivation = 0.7f;

		public static InputMapper Default { get; } = new InputMapper();

		public class Context
		{
			public int actionId { get; set; } = -1;
			public ControllerMap controllerMap { get; set; }
			public AxisRange actionRange { get; set; }
			public ActionElementMap actionElementMapToReplace { get; set; }
		}

		public class Options
		{
			public bool allowKeyboardModifierKeyAsPrimary { get; set; }
			/// <summary>
			/// This option is never read: bindings made here never carry modifier keys, unlike
			/// Rewired, which can bind a key together with held modifiers.
			/// </summary>
			public bool allowKeyboardKeysWithModifiers { get; set; } = true;
			public bool ignoreMouseXAxis { get; set; } = true;
			public bool ignoreMouseYAxis { get; set; } = true;
			public ConflictResponse defaultActionWhenConflictFound { get; set; } = ConflictResponse.Replace;
			public int[] checkForConflictsWithPlayerIds { get; set; }
			public bool checkForConflictsWithSystemPlayer { get; set; }
			public bool checkForConflictsWithSelf { get; set; } = true;
			public bool checkForConflictsWithAllPlayers { get; set; }
			public bool checkForConflicts { get; set; } = true;
			public float timeout { get; set; } = 5f;
			public bool allowButtonsOnFullAxisAssignment { get; set; } = true;
			public bool allowButtons { get; set; } = true;
			public bool allowAxes { get; set; } = true;
			public float holdDurationToMapKeyboardModifierKeyAsPrimary { get; set; } = 1f;
		}

		public class EventData
		{
			internal EventData(InputMapper inputMapper) { this.inputMapper = inputMapper; }
			internal InputMapper inputMapper { get; private set; }
		}

		public class InputMappedEventData : EventData
		{
			internal InputMappedEventData(InputMapper m, ActionElementMap aem) : base(m) { actionElementMap = aem; }
			/// <summary>
			/// This property is internal here, as are conflicts and message below; Rewired's event
			/// data exposes them publicly, so they can't be read outside this assembly.
			/// </summary>
			internal ActionElementMap actionElementMap { get; private set; }
		}

		public class ConflictFoundEventData : EventData
		{
			internal ConflictFoundEventData(InputMapper m, ActionElementMap[] conflicts, bool isProtected, Action<ConflictResponse> callback) : base(m)
			{
				this.conflicts = conflicts;
				this.isProtected = isProtected;
				responseCallback = callback;
			}
			internal IList<ActionElementMap> conflicts { get; private set; }
			public bool isProtected { get; private set; }
			public Action<ConflictResponse> responseCallback { get; private set; }
		}

		public class CanceledEventData : EventData { internal CanceledEventData(InputMapper m) : base(m) { } }
		public class TimedOutEventData : EventData { internal TimedOutEventData(InputMapper m) : base(m) { } }
		public class StoppedEventData : EventData { internal StoppedEventData(InputMapper m) : base(m) { } }
		public class ErrorEventData : EventData
		{
			internal ErrorEventData(InputMapper m, string message) : base(m) { this.message = message; }
			internal string message { get; private set; }
		}

		public event Action<InputMappedEventData> InputMappedEvent;
		public event Action<ConflictFoundEventData> ConflictFoundEvent;
		public event Action<CanceledEventData> CanceledEvent;
		public event Action<TimedOutEventData> TimedOutEvent;
		public event Action<StoppedEventData> StoppedEvent;
		public event Action<ErrorEventData> ErrorEvent;

		Context m_context;
		int m_startFrame;
		float m_startTime;
		bool m_waitingForResponse;

		public Options options { get; set; } = new Options();
		public Status status { get; private set; }

		public bool Start(Context mappingContext)
		{
			if (status != Status.Idle || mappingContext == null || mappingContext.controllerMap == null
				|| ReInput.mapping.Actions.All(a => a.id != mappingContext.actionId))
				return false;
			m_context = mappingContext;
			m_startFrame = Time.frameCount;
			m_startTime = Time.unscaledTime;
			m_waitingForResponse = false;
			status = Status.Listening;
			return true;
		}

		/// <summary>
		/// Stop and Cancel are internal in this stub, while Rewired's InputMapper offers them
		/// publicly.
		/// </summary>
		internal void Stop()
		{
			if (status == Status.Idle) return;
			status = Status.Idle;
			m_context = null;
			m_waitingForResponse = false;
			StoppedEvent?.Invoke(new StoppedEventData(this));
		}

		internal void Cancel()
		{
			if (status == Status.Idle) return;
			CanceledEvent?.Invoke(new CanceledEventData(this));
			Stop();
		}

		// Called once a frame: looks at the elements that became active on the map's controller since listening began.
		internal void Tick()
		{
			// Mapping advances only when something calls Tick; Rewired's InputMapper updates on
			// its own every frame while listening.
			if (status != Status.Listening || m_waitingForResponse) return;
			if (options.timeout > 0f && Time.unscaledTime - m_startTime >= options.timeout)
			{
				TimedOutEvent?.Invoke(new TimedOutEventData(this));
				Stop();
				return;
			}
			if (Time.frameCount == m_startFrame) return;
			ActionElementMap candidate = Poll(m_context.controllerMap.controller);
			if (candidate != null) Found(candidate);
		}

		ActionElementMap Poll(Controller c)
		{
			foreach (ControllerElementIdentifier e in c.ElementIdentifiers)
			{
				if (e.elementType == ControllerElementType.Button)
				{
					if (!options.allowButtons) continue;
					if (m_context.actionRange == AxisRange.Full && !options.allowButtonsOnFullAxisAssignment) continue;
					if (IsModifier(c, e.id) && !ModifierAccepted(c, e.id)) continue;
					if (!c.IsButtonPressed(e.id, false) || (c.IsButtonPressed(e.id, true) && !IsModifier(c, e.id))) continue;
					Pole pole = m_context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
					return new ActionElementMap(m_context.actionId, ControllerElementType.Button, e.id, AxisRange.Positive, pole);
				}
				if (!options.allowAxes) continue;
				if (c.type == ControllerType.Mouse && ((e.id == Mouse.Horizontal && options.ignoreMouseXAxis) || (e.id == Mouse.Vertical && options.ignoreMouseYAxis))) continue;
				float v = c.GetValue(e.id, false), before = c.GetValue(e.id, true);
				if (Mathf.Abs(v) < AxisActivation || Mathf.Abs(before) >= AxisActivation) continue;
				if (m_context.actionRange == AxisRange.Full)
					return new ActionElementMap(m_context.actionId, ControllerElementType.Axis, e.id, AxisRange.Full, Pole.Positive);
				return new ActionElementMap(m_context.actionId, ControllerElementType.Axis, e.id, v > 0f ? AxisRange.Positive : AxisRange.Negative,
					m_context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive);
			}
			return null;
		}

		static bool IsModifier(Controller c, int elementId)
		{
			if (c.type != ControllerType.Keyboard) return false;
			KeyboardKeyCode k = (KeyboardKeyCode)elementId;
			return k >= KeyboardKeyCode.RightShift && k <= KeyboardKeyCode.LeftCommand;
		}

		// A modifier key binds alone only when allowed, and once held for the hold duration (released earlier, it is let go).
		bool ModifierAccepted(Controller c, int elementId)
		{
			if (!options.allowKeyboardModifierKeyAsPrimary) return false;
			if (!c.IsButtonPressed(elementId, false)) return false;
			return options.holdDurationToMapKeyboardModifierKeyAsPrimary <= 0f ? !c.IsButtonPressed(elementId, true)
				: c.HeldFor(elementId) >= options.holdDurationToMapKeyboardModifierKeyAsPrimary && c.HeldFor(elementId) - Time.unscaledDeltaTime < options.holdDurationToMapKeyboardModifierKeyAsPrimary;
		}

		void Found(ActionElementMap candidate)
		{
			ActionElementMap[] conflicts = options.checkForConflicts ? Conflicts(candidate) : new ActionElementMap[0];
			if (conflicts.Length == 0)
			{
				Assign(candidate, conflicts, false);
				return;
			}
			bool isProtected = conflicts.Any(m => !UserData.IsUserAssignable(m.controllerMap.categoryId));
			Action<ConflictResponse> respond = r => Respond(r, candidate, conflicts);
			if (ConflictFoundEvent == null)
			{
				respond(options.defaultActionWhenConflictFound);
				return;
			}
			m_waitingForResponse = true;
			ConflictFoundEvent(new ConflictFoundEventData(this, conflicts, isProtected, respond));
		}

		void Respond(ConflictResponse response, ActionElementMap candidate, ActionElementMap[] conflicts)
		{
			if (status != Status.Listening) return;
			m_waitingForResponse = false;
			switch (response)
			{
				case ConflictResponse.Cancel: Cancel(); break;
				case ConflictResponse.Replace: Assign(candidate, conflicts, true); break;
				case ConflictResponse.Add: Assign(candidate, conflicts, false); break;
				default: break;
			}
		}

		// Bindings of the same element in the maps of the players looked at (the replaced binding excepted).
		ActionElementMap[] Conflicts(ActionElementMap candidate)
		{
			Controller c = m_context.controllerMap.controller;
			Player owner = ReInput.players.AllPlayers.FirstOrDefault(p => p.controllers.maps.GetMaps(c)?.Contains(m_context.controllerMap) == true);
			IEnumerable<Player> players = ReInput.players.AllPlayers.Where(p =>
				(p == owner && options.checkForConflictsWithSelf)
				|| (p != owner && p.id != UserData.SystemPlayerId && options.checkForConflictsWithAllPlayers)
				|| (p.id == UserData.SystemPlayerId && options.checkForConflictsWithSystemPlayer)
				|| (options.checkForConflictsWithPlayerIds != null && options.checkForConflictsWithPlayerIds.Contains(p.id)));
			return players.SelectMany(p => p.controllers.maps.GetMaps(c) ?? new List<ControllerMap>())
				.SelectMany(m => m.AllMaps)
				.Where(m => m != m_context.actionElementMapToReplace && m.SameElement(candidate))
				.Distinct().ToArray();
		}

		void Assign(ActionElementMap candidate, ActionElementMap[] conflicts, bool removeConflicts)
		{
			if (removeConflicts)
				foreach (ActionElementMap m in conflicts)
					m.controllerMap.Remove(m);
			ActionElementMap old = m_context.actionElementMapToReplace;
			if (old != null && old.controllerMap == m_context.controllerMap) m_context.controllerMap.Replace(old, candidate);
			else
			{
				old?.controllerMap?.Remove(old);
				m_context.controllerMap.Add(candidate);
			}
			InputMappedEvent?.Invoke(new InputMappedEventData(this, candidate));
			Stop();
		}
	}
}
