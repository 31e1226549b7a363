// Stand-in for UnityEngine.UI (Graphic, Image, Button, Toggle, Slider, layout groups), Canvas, CanvasGroup and EventSystems (EventSystem, EventTrigger).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		[SerializeField] private Camera m_Camera;
		public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1f;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private bool m_BlocksRaycasts = true;
		public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
		public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		private static Material s_DefaultMaterial;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private Material m_Material;
		public virtual Color color { get => m_Color; set => m_Color = value; }
		public virtual Material material
		{
			get => m_Material != null ? m_Material : (s_DefaultMaterial ??= new Material((Material)null) { name = "Default UI Material" });
			set => m_Material = value;
		}
		public RectTransform rectTransform => transform as RectTransform;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		[SerializeField] private Sprite m_Sprite;
		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public float alphaHitTestMinimumThreshold { get; set; }
	}

	public class Selectable : MonoBehaviour
	{
		[SerializeField] private bool m_Interactable = true;
		public bool interactable { get => m_Interactable; set => m_Interactable = value; }

		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (var t = transform; t != null; t = t.parent)
				foreach (var c in t.gameObject.components)
					if (c is CanvasGroup g && g.enabled && !g.interactable) return false;
			return true;
		}
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		[SerializeField] private bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn { get => m_IsOn; set => Set(value, true); }
		public void SetIsOnWithoutNotify(bool value) => Set(value, false);

		private void Set(bool value, bool notify)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (notify) onValueChanged.Invoke(value);
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		[SerializeField] private float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public float value { get => m_Value; set => Set(value, true); }
		public void SetValueWithoutNotify(float input) => Set(input, false);

		private void Set(float input, bool notify)
		{
			// The value is clamped to 0 to 1 here, since this stub has no minValue, maxValue or
			// wholeNumbers, unlike Unity's Slider, which clamps to its own range.
			float v = Mathf.Clamp01(input);
			if (m_Value == v) return;
			m_Value = v;
			if (notify) m_OnValueChanged.Invoke(v);
		}
	}

	/// <summary>
	/// These layout groups are empty and never move or size their children, unlike Unity, which
	/// arranges the children of such a group.
	/// </summary>
	public abstract class LayoutGroup : MonoBehaviour { }
	public class VerticalLayoutGroup : LayoutGroup { }
	public class GridLayoutGroup : LayoutGroup { }
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour { }

	public class BaseEventData { }
	public class PointerEventData : BaseEventData { }
	public enum EventTriggerType { PointerEnter = 0 }

	// runs its entries' callbacks when the pointer enters it (the host's hover)
	public class EventTrigger : MonoBehaviour
	{
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
		[Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }

		[SerializeField] private List<Entry> m_Delegates = new List<Entry>();
		public List<Entry> triggers => m_Delegates;

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			foreach (var e in m_Delegates) if (e.eventID == EventTriggerType.PointerEnter) e.callback.Invoke(eventData);
		}
	}
}
