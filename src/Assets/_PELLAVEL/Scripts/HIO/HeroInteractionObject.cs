/*
 * Tracks how far each actor has got in interacting with a world object, and shows or hides a
 * world-space sign in response to game events. Init reads availability and the instant flag from
 * the behaviour cast to Interactable. When a UI point is set, it also builds a sign of the
 * configured kind and leaves it inactive. OnGameEvent then maintains one progress entry per actor:
 * a start event adds it at zero, progress events update it, and stop or completion events remove
 * it. The sign is hidden once no actor remains, unless selection or availability keeps it shown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using rpg.location;
using rpg.ui;
using pellavel;
using pellavel.unity;
using rpg.game;
using rpg.gameitem;
using Interactable = rpg.location.Interactable;

namespace rpg.gameobject
{
	public class HeroInteractionObject : GameItemObject
	{
		public enum UIType
		{
			None,
			Action,
			Talk,
			Heal,
		}

		[SerializeField] private UIType _UIType = UIType.None;
		[SerializeField] private Transform _UIPoint;
		[SerializeField] private Events _OnInteracionEvents;
		[SerializeField] private Events _SetInteractedEvents;

		class Interaction
		{
			public string actorID;
			public float progress;
		}

		bool m_selected = false;
		bool m_availableForInteraction = false;
		bool m_interactionLocked = false;
		bool m_selectable = true;
		/// <summary>
		/// Holds at most one entry per actor ID, because SetInteractionProgress reuses an existing
		/// entry before adding a new one.
		/// </summary>
		List<Interaction> m_interactionProgresses = new List<Interaction>();

		public bool availableForInteraction
		{
			get
			{
				// All three must hold: initialized, last reported as available (by Init or an
				// availability event), and not locked through LockInteraction.
				return this.initialized && m_availableForInteraction && !m_interactionLocked;
			}
		}

		public float interactionProgress
		{
			get
			{
				// Prefers the first hero's own entry. Otherwise it falls back to the oldest entry,
				// or 0 when nobody interacts. Example: only actor B at 0.4 gives 0.4.
				var i = GetInteraction(App.game.firstHeroID);
				if (i != null)
					return i.progress;
				else
				{
					return m_interactionProgresses.Count > 0 ? m_interactionProgresses[0].progress : 0f;
				}
			}
		}

		public bool onInteraction
		{
			get
			{
				return m_interactionProgresses.Count > 0;
			}
		}

		public bool instant
		{
			get;
			private set;
		}

		public bool selectable
		{
			get
			{
				return m_selectable;
			}
		}

		public UIType uiType
		{
			get
			{
				return _UIType;
			}
		}

		protected bool selected
		{
			get
			{
				return m_selected;
			}
		}

		public void LockInteraction(bool locked)
		{
			m_interactionLocked = locked;
		}

		public void SetSelectable(bool selectable)
		{
			m_selectable = selectable;
		}

		public virtual void SelectForInteraction(bool select)
		{
			m_selected = select;
			ShowUI(select);
		}

		protected override void OnGameEvent(IEvent e)
		{
			base.OnGameEvent(e);
			switch (e.eventType)
			{
				case QHEventType.M2A_OnInteraction:
					{
						SetInteractionProgress(e.asString, 0f);
						ShowUI(true);
						break;
					}
				case QHEventType.M2A_InteractionProgress:
					{
						var p = e.As<QHEvents.InteractionProgressParams>();
						// Progress arrives in percent, so 50 becomes 0.5, on the same 0 to 1 scale
						// as the 0 set at start.
						SetInteractionProgress(p.actorID, p.progress / 100f);
						break;
					}
				case QHEventType.M2A_AvailableForInteraction:
					{
						m_availableForInteraction = e.asBool;
						// Becoming available again does not show the sign; that waits for
						// selection or an interaction start.
						if (!m_availableForInteraction)
						{
							ShowUI(false);
						}
						break;
					}
				case QHEventType.M2A_InteractionStopped:
					{
						RemoveInteraction(e.asString);
						// If another actor is still interacting, the sign stays visible.
						if (m_interactionProgresses.Count == 0)
						{
							ShowUI(false);
						}
						break;
					}
				case QHEventType.M2A_Interacted:
					{
						// The finishing actor is removed first, so its own entry does not stop the
						// count check below from reaching zero.
						RemoveInteraction(e.asString);
						OnInteraction(e.asString);

						if (ui && m_interactionProgresses.Count == 0)
						{
							var sign = ui.GetComponent<ActionSign>();
							if (sign)
								sign.OnFinishInteraction();

							// A currently selected object keeps its sign after completion.
							if (!m_selected)
								ShowUI(false);
						}
						break;
					}
			}
		}

		protected virtual void OnInteraction(string actorID)
		{
			_OnInteracionEvents.Invoke();

			// The sign is hidden here only if the object is by now unavailable or locked.
			if (!availableForInteraction)
				ShowUI(false);
		}

		protected override void Init()
		{
			// The behaviour must be an Interactable; its fields are read straight after the cast.
			var interactable = behavior as Interactable;

			m_availableForInteraction = interactable.availableForInteraction;
			instant = interactable.instant;
			if (_UIPoint)
			{
				ActionSign uiSign = null;
				// UIType.None leaves uiSign null, so no sign is built even when a UI point is
				// assigned.
				switch (_UIType)
				{
					case UIType.Action:
						uiSign = ObjectCreator.CreateActionSign();
						break;
					case UIType.Talk:
						uiSign = ObjectCreator.CreateTalkSign();
						break;
					case UIType.Heal:
						uiSign = ObjectCreator.CreateHealSign();
						break;
				}
				if (uiSign)
				{
					var rt = uiSign.GetComponent<RectTransform>();
					SetUI(rt);
					uiPoint = _UIPoint;
					rt.position = _UIPoint.position;
					// Orients the sign along world forward, whatever the object's rotation.
					rt.forward = Vector3.forward;
					InitWorldUI(rt, 1);
					uiSign.SetHIO(this);
					// The sign starts hidden, and ShowUI reveals it later.
					uiSign.gameObject.SetActive(false);
				}
			}

			// An item already interacted with before initialization gets its interacted events run
			// once here.
			if (interactable.interacted)
			{
				_SetInteractedEvents.Invoke();
			}
		}

		void SetInteractionProgress(string actorID, float progress)
		{
			// Reuses the actor's entry if present, so repeated start events reset that actor to 0
			// rather than adding a duplicate.
			var i = GetInteraction(actorID);
			if (i == null)
			{
				i = new Interaction();
				i.actorID = actorID;
				m_interactionProgresses.Add(i);
			}
			i.progress = progress;
		}

		Interaction GetInteraction(string actorID)
		{
			return m_interactionProgresses.FirstOrDefault(i => i.actorID == actorID);
		}

		void RemoveInteraction(string actorID)
		{
			m_interactionProgresses.RemoveAll(i => i.actorID == actorID);
		}
	}
}
