// Stand-in for UnityEngine.UI's Dropdown, InputField and ScrollRect (Unity is not here). Dropdown keeps its options and
// clamps value, firing onValueChanged on change; its list is never shown. InputField's text setter passes each character
// through onValidateInput and fires onValueChanged; selecting it focuses it (isFocused), deselecting it ends the edit.
// No keyboard input is read. ScrollRect keeps a normalized position and links it with its scrollbars both ways; its
// content is not moved.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;

			public OptionData(string text)
			{
				m_Text = text;
			}

			public string text { get { return m_Text; } set { m_Text = value; } }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		// As Unity: ignored when unchanged or without options, else clamped to the options and onValueChanged fired.
		public int value
		{
			get { return m_Value; }
			// Unity also refreshes the shown caption here; this stub has no caption.
			set
			{
				if (value == m_Value || m_Options.Count == 0)
				{
					return;
				}
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void AddOptions(List<string> options)
		{
			foreach (string s in options)
			{
				m_Options.Add(new OptionData(s));
			}
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
		}

		// The list is never shown here.
		public void Hide()
		{
		}
	}

	public class InputField : Selectable
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] string m_Text = "";
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		bool m_AllowInput;

		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool isFocused { get { return m_AllowInput; } }
		public OnValidateInput onValidateInput { get; set; }

		public string text
		{
			get { return m_Text; }
			// Unity also removes null characters, cuts to characterLimit and applies
			// characterValidation; this stub only runs onValidateInput over each character.
			set
			{
				string v = value ?? "";
				if (v == m_Text)
				{
					return;
				}
				if (onValidateInput != null)
				{
					m_Text = "";
					for (int i = 0; i < v.Length; i++)
					{
						char c = onValidateInput(m_Text, m_Text.Length, v[i]);
						if (c != 0)
						{
							m_Text += c;
						}
					}
				}
				else
				{
					m_Text = v;
				}
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		/// <summary>
		/// Unity raises focus only at the next LateUpdate after this call; here isFocused turns
		/// true at once.
		/// </summary>
		void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			m_AllowInput = true;
		}

		void DeactivateInputField()
		{
			m_AllowInput = false;
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}
	}

	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] Scrollbar m_HorizontalScrollbar;
		[SerializeField] Scrollbar m_VerticalScrollbar;
		Vector2 m_NormalizedPosition;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }

		public Scrollbar horizontalScrollbar
		{
			get { return m_HorizontalScrollbar; }
			set { Listen(m_HorizontalScrollbar, value, SetHorizontalNormalizedPosition); m_HorizontalScrollbar = value; }
		}

		public Scrollbar verticalScrollbar
		{
			get { return m_VerticalScrollbar; }
			set { Listen(m_VerticalScrollbar, value, SetVerticalNormalizedPosition); m_VerticalScrollbar = value; }
		}

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set
			{
				SetHorizontalNormalizedPosition(value.x);
				SetVerticalNormalizedPosition(value.y);
			}
		}

		/// <summary>
		/// Unity adds these listeners only while horizontal or vertical is on for that scrollbar;
		/// this stub ignores both flags, here and in OnEnable.
		/// </summary>
		void Listen(Scrollbar old, Scrollbar now, UnityAction<float> call)
		{
			if (!IsActive())
			{
				return;
			}
			if (old != null)
			{
				old.onValueChanged.RemoveListener(call);
			}
			if (now != null)
			{
				now.onValueChanged.AddListener(call);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_HorizontalScrollbar != null)
			{
				m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
			}
			if (m_VerticalScrollbar != null)
			{
				m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
			}
		}

		protected override void OnDisable()
		{
			if (m_HorizontalScrollbar != null)
			{
				m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
			}
			if (m_VerticalScrollbar != null)
			{
				m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
			}
			base.OnDisable();
		}

		void SetHorizontalNormalizedPosition(float value)
		{
			m_NormalizedPosition.x = value;
			if (m_HorizontalScrollbar != null)
			{
				m_HorizontalScrollbar.value = value;
			}
		}

		void SetVerticalNormalizedPosition(float value)
		{
			m_NormalizedPosition.y = value;
			if (m_VerticalScrollbar != null)
			{
				m_VerticalScrollbar.value = value;
			}
		}
	}
}
