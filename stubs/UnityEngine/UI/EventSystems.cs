// Stand-in for UnityEngine.EventSystems (Unity is not here): UIBehaviour, EventSystem (current is the last enabled one;
// SetSelectedGameObject sends OnDeselect/OnSelect to the handlers), the event data, the handler interfaces and
// ExecuteEvents.Execute. There is no input module or raycasting: events reach handlers only through these calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public class BaseEventData
	{
		/// <summary>
		/// The event system passed in is dropped and the object keeps no state, unlike Unity's
		/// BaseEventData, which stores it and offers selectedObject, used and Use().
		/// </summary>
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public GameObject pointerPress { get; set; }
		public InputButton button { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return (h, e) => h.OnPointerEnter((PointerEventData)e); } }
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return (h, e) => h.OnPointerExit((PointerEventData)e); } }
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, e) => h.OnPointerDown((PointerEventData)e); } }
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, e) => h.OnPointerUp((PointerEventData)e); } }
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, e) => h.OnPointerClick((PointerEventData)e); } }
		public static EventFunction<ISelectHandler> selectHandler { get { return (h, e) => h.OnSelect(e); } }
		public static EventFunction<IDeselectHandler> deselectHandler { get { return (h, e) => h.OnDeselect(e); } }
		public static EventFunction<ISubmitHandler> submitHandler { get { return (h, e) => h.OnSubmit(e); } }

		// Calls functor on every active and enabled component of target that implements T; true if any handled it.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}
			bool handled = false;
			foreach (Component c in target.GetComponents<Component>())
			{
				Behaviour b = c as Behaviour;
				if (!(c is T) || (b != null && !b.isActiveAndEnabled))
				{
					continue;
				}
				// An exception thrown by a handler leaves this loop and the remaining components
				// get no call, unlike Unity's Execute, which logs the exception and goes on to the
				// next handler.
				functor((T)(object)c, eventData);
				handled = true;
			}
			return handled;
		}
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		[SerializeField] GameObject m_FirstSelected;
		GameObject m_CurrentSelected;
		bool m_SelectionGuard;

		// The last enabled EventSystem that still exists.
		public static EventSystem current
		{
			// This returns the most recently enabled system and has no setter, unlike Unity's
			// EventSystem.current, which returns the first system in its list and can also be
			// assigned.
			get
			{
				s_Systems.RemoveAll(s => s == null);
				return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null;
			}
		}

		public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			s_Systems.Remove(this);
			s_Systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_Systems.Remove(this);
			base.OnDisable();
		}

		// Unity's input module selects the first selected object when it starts; there is no input module here.
		protected override void Start()
		{
			base.Start();
			if (m_CurrentSelected == null && m_FirstSelected != null)
			{
				SetSelectedGameObject(m_FirstSelected);
			}
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		// Sends OnDeselect to the old selection and OnSelect to the new one, as Unity does.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			if (selected == m_CurrentSelected)
			{
				return;
			}
			m_SelectionGuard = true;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			m_SelectionGuard = false;
		}
	}
}
