// Stand-in for UnityEngine.UI's Selectable, Navigation, ColorBlock, SpriteState, Button, Toggle, ToggleGroup, Slider and
// Scrollbar (Unity is not here). Selection state follows the pointer and selection events as Unity's does (no visual
// transition is drawn); IsInteractable honours parent CanvasGroups. Button.onClick fires on click/submit; Toggle.isOn,
// Slider.value and Scrollbar.value fire onValueChanged when they change; a ToggleGroup turns the other toggles off.
// No input is polled: events come from EventSystem/ExecuteEvents or the caller.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct Navigation
	{
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
	}

	[Serializable]
	public struct SpriteState
	{
	}

	/// <summary>
	/// Unlike Unity's Selectable, this has no Select(), no list of all selectables and no move
	/// handling, so the navigation mode is stored and checked on pointer down but neighbours are
	/// never followed.
	/// </summary>
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Disabled = 3 }

		[SerializeField] Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
		[SerializeField] ColorBlock m_Colors = new ColorBlock
		{
			normalColor = new Color(1f, 1f, 1f, 1f),
			highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
			pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
			disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5f)
		};
		[SerializeField] SpriteState m_SpriteState;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		SelectionState m_CurrentSelectionState;
		bool isPointerInside;
		bool isPointerDown;
		bool hasSelection;

		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; OnSetProperty(); } }
		public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; OnSetProperty(); } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; OnSetProperty(); } }

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
				{
					return;
				}
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
				if (m_Interactable)
				{
					UpdateSelectionState(null);
				}
				OnSetProperty();
			}
		}

		protected SelectionState currentSelectionState { get { return m_CurrentSelectionState; } }

		// False when this or an enabled CanvasGroup above it (up to one that ignores its parents) is not interactable.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.interactable)
					{
						return false;
					}
					if (g.ignoreParentGroups)
					{
						stop = true;
					}
				}
				if (stop)
				{
					break;
				}
			}
			return true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_CurrentSelectionState = hasSelection ? SelectionState.Highlighted : SelectionState.Normal;
			InternalEvaluateAndTransitionToSelectionState(true);
		}

		protected override void OnDisable()
		{
			InstantClearState();
			base.OnDisable();
		}

		void OnSetProperty()
		{
			InternalEvaluateAndTransitionToSelectionState(false);
		}

		protected virtual void InstantClearState()
		{
			isPointerInside = false;
			isPointerDown = false;
			hasSelection = false;
			m_CurrentSelectionState = SelectionState.Normal;
		}

		// Unity tints or swaps targetGraphic here; nothing is drawn in this stand-in.
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
		}

		protected void UpdateSelectionState(BaseEventData eventData)
		{
			if (IsPressed())
			{
				m_CurrentSelectionState = SelectionState.Pressed;
			}
			else if (IsHighlighted(eventData))
			{
				m_CurrentSelectionState = SelectionState.Highlighted;
			}
			else
			{
				m_CurrentSelectionState = SelectionState.Normal;
			}
		}

		bool IsPressed()
		{
			return IsActive() && isPointerInside && isPointerDown;
		}

		bool IsHighlighted(BaseEventData eventData)
		{
			if (!IsActive() || IsPressed())
			{
				return false;
			}
			bool selected = hasSelection;
			PointerEventData pointer = eventData as PointerEventData;
			if (pointer != null)
			{
				selected |= (isPointerDown && !isPointerInside && pointer.pointerPress == gameObject)
					|| (!isPointerDown && isPointerInside && pointer.pointerPress == gameObject)
					|| (!isPointerDown && isPointerInside && pointer.pointerPress == null);
			}
			else
			{
				selected |= isPointerInside;
			}
			return selected;
		}

		void EvaluateAndTransitionToSelectionState(BaseEventData eventData)
		{
			if (!IsActive())
			{
				return;
			}
			UpdateSelectionState(eventData);
			InternalEvaluateAndTransitionToSelectionState(false);
		}

		void InternalEvaluateAndTransitionToSelectionState(bool instant)
		{
			SelectionState state = m_CurrentSelectionState;
			if (IsActive() && !IsInteractable())
			{
				state = SelectionState.Disabled;
			}
			DoStateTransition(state, instant);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
			isPointerDown = true;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			isPointerDown = false;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
			EvaluateAndTransitionToSelectionState(eventData);
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		void Press()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			Press();
		}

		/// <summary>
		/// This only invokes onClick, while Unity's Button also shows its pressed state for a
		/// moment after a submit.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public ToggleGroup group
		{
			get { return m_Group; }
			set { SetToggleGroup(value, true); }
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable()
		{
			if (m_Group != null)
			{
				m_Group.UnregisterToggle(this);
			}
			base.OnDisable();
		}

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			ToggleGroup oldGroup = m_Group;
			if (m_Group != null)
			{
				m_Group.UnregisterToggle(this);
			}
			if (setMemberValue)
			{
				m_Group = newGroup;
			}
			if (newGroup != null && IsActive())
			{
				newGroup.RegisterToggle(this);
				if (newGroup != oldGroup && m_IsOn)
				{
					newGroup.NotifyToggleOn(this);
				}
			}
		}

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
			{
				return;
			}
			m_IsOn = value;
			if (m_Group != null && IsActive() && (m_IsOn || !m_Group.AllowsAllOff()))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this);
			}
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(m_IsOn);
			}
		}

		void InternalToggle()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			InternalToggle();
		}
	}

	/// <summary>
	/// Unlike Unity's ToggleGroup, allowSwitchOff, AnyTogglesOn and ActiveToggles are not exposed,
	/// so callers cannot read or change the switch-off rule from outside.
	/// </summary>
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;
		readonly List<Toggle> m_Toggles = new List<Toggle>();


		/// <summary>
		/// Any toggle is accepted here, even one that was never registered, while Unity's
		/// ToggleGroup throws an ArgumentException for a toggle that is not in the group.
		/// </summary>
		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle t in m_Toggles.ToArray())
			{
				if (t != toggle)
				{
					t.isOn = false;
				}
			}
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			m_Toggles.Remove(toggle);
		}

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
			{
				m_Toggles.Add(toggle);
			}
		}

		// Whether a toggle may turn off now: allowSwitchOff, or another toggle in the group is on.
		internal bool AllowsAllOff()
		{
			return m_AllowSwitchOff || m_Toggles.Exists(t => t.isOn);
		}

		public void SetAllTogglesOff()
		{
			bool old = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (Toggle t in m_Toggles.ToArray())
			{
				t.isOn = false;
			}
			m_AllowSwitchOff = old;
		}
	}

	/// <summary>
	/// Unlike Unity's Slider, there is no drag handling, no minValue setter and no wholeNumbers, so
	/// value changes only through its setter or maxValue.
	/// </summary>
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }

		// Clamped to 0..maxValue.
		public virtual float value
		{
			get { return m_Value; }
			set { Set(value); }
		}

		void Set(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == v)
			{
				return;
			}
			m_Value = v;
			m_OnValueChanged.Invoke(v);
		}
	}

	/// <summary>
	/// Unlike Unity's Scrollbar, there is no size, direction or drag handling, so value changes
	/// only through its setter or numberOfSteps.
	/// </summary>
	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		[SerializeField] float m_Value;
		[SerializeField] int m_NumberOfSteps;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

		public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; Set(m_Value); } }

		// Clamped to 0..1 and rounded to the steps when numberOfSteps > 1.
		public float value
		{
			get
			{
				float v = m_Value;
				if (m_NumberOfSteps > 1)
				{
					v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
				}
				return v;
			}
			set { Set(value); }
		}

		void Set(float input)
		{
			float old = value;
			m_Value = Mathf.Clamp01(input);
			if (old == value)
			{
				return;
			}
			m_OnValueChanged.Invoke(value);
		}
	}
}
