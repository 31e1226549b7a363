// Stand-in for TextMeshPro (TMPro): a plain text renderer that prints `name: text`, dropdown and input field.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		private static readonly Regex s_Tags = new Regex("<[^>]*>");
		[SerializeField] private string m_text = "";
		[SerializeField] private int m_maxVisibleCharacters = 99999;

		public virtual string text
		{
			get => m_text;
			set
			{
				if (m_text == value) return;
				m_text = value;
				if (gameObject.activeInHierarchy) Console.WriteLine(gameObject.name + ": " + value);
			}
		}

		/// <summary>
		/// The value is only stored here, unlike TextMeshPro, where it limits how many characters
		/// are drawn; setting text still prints all of it.
		/// </summary>
		public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
		public string GetParsedText() => m_text == null ? "" : s_Tags.Replace(m_text, "");
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;
			public OptionData() { }
			public OptionData(string text) { m_Text = text; }
			public string text { get => m_Text; set => m_Text = value; }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private int m_Value;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options { get => m_Options; set => m_Options = value; }
		public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public int value { get => m_Value; set => Set(value, true); }
		public void SetValueWithoutNotify(int input) => Set(input, false);

		private void Set(int input, bool notify)
		{
			int v = Mathf.Clamp(input, 0, Math.Max(0, m_Options.Count - 1));
			if (m_Value == v) return;
			m_Value = v;
			if (notify) m_OnValueChanged.Invoke(v);
		}

		public void AddOptions(List<OptionData> list) => m_Options.AddRange(list);
		public void AddOptions(List<string> list) { foreach (var s in list) m_Options.Add(new OptionData(s)); }
		public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
		/// <summary>
		/// An empty body, unlike TextMeshPro, which redraws the caption for the current value.
		/// </summary>
		public void RefreshShownValue() { }
	}

	public class TMP_InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] private string m_Text = "";
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public bool isFocused { get; set; } // set: the host's

		public string text
		{
			get => m_Text;
			set
			{
				value ??= "";
				if (m_Text == value) return;
				m_Text = value;
				m_OnValueChanged.Invoke(value);
			}
		}
	}
}
