// Stand-in for Unity's Selectable (UnityEngine.UI): interactable state, navigation and selection through the event system.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
	{
		protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

		bool m_interactable = true;
		Navigation m_navigation = new Navigation { mode = Navigation.Mode.Automatic };
		bool m_hasSelection;
		bool m_isPointerDown;

		internal Graphic targetGraphic { get; set; }
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public Navigation navigation { get { return m_navigation; } set { m_navigation = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }

		public bool interactable
		{
			get { return m_interactable; }
			set
			{
				if (m_interactable == value)
					return;
				m_interactable = value;
				if (!m_interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
				DoStateTransition(currentSelectionState, false);
			}
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
					return SelectionState.Disabled;
				if (m_isPointerDown)
					return SelectionState.Pressed;
				if (m_hasSelection)
					return SelectionState.Selected;
				// Highlighted is never returned here because no pointer enter or exit is tracked,
				// whereas Unity reports Highlighted while the pointer is inside.
				return SelectionState.Normal;
			}
		}

		public virtual bool IsInteractable()
		{
			if (!m_interactable)
				return false;
			for (var t = transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled)
				{
					if (!g.interactable)
						return false;
					if (g.ignoreParentGroups)
						break;
				}
			}
			return true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				m_hasSelection = true;
			DoStateTransition(currentSelectionState, true);
		}

		protected override void OnDisable()
		{
			m_hasSelection = false;
			m_isPointerDown = false;
			DoStateTransition(currentSelectionState, true);
			base.OnDisable();
		}

		/// <summary>
		/// This does nothing here; Unity tints the target graphic, swaps its sprite or triggers an
		/// animation for the new state.
		/// </summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
		}

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting)
				return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			m_isPointerDown = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			m_isPointerDown = false;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			m_hasSelection = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			m_hasSelection = false;
			DoStateTransition(currentSelectionState, false);
		}
	}
}
