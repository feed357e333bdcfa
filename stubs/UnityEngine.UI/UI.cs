// Stand-in for UnityEngine.UI: Graphic, Image, RawImage, Text, Button, Toggle, ScrollRect, Canvas.
// Nothing is drawn; the host reads the state (text, active, interactable) and presses buttons through onClick.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class Canvas : Behaviour { public Camera worldCamera; public int sortingOrder; }
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public Material material;
		public bool raycastTarget = true;
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		public Sprite overrideSprite;
		public Type type;
		public float fillAmount = 1f;
		public bool preserveAspect;
	}

	public class RawImage : MaskableGraphic { public Texture texture; public Rect uvRect = new Rect(0, 0, 1, 1); public void SetNativeSize() { } }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		/// <summary>
		/// Falls back to the Image on the same object when targetGraphic is not one; Unity returns
		/// only targetGraphic as Image.
		/// </summary>
		public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } set { targetGraphic = value; } }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		internal protected override void OnCloned(Func<object, object> _Remap)
		{
			ButtonClickedEvent copy = new ButtonClickedEvent();
			copy.CopyFrom(onClick, _Remap);
			onClick = copy;
		}
	}

	public class ToggleGroup : UIBehaviour { public bool allowSwitchOff; }

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleGroup group;
		bool m_IsOn;
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				// allowSwitchOff is ignored: the last toggle on in a group can be switched off
				// here, which Unity refuses when that flag is false.
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (value && group != null)
					foreach (Toggle other in FindObjectsOfType<Toggle>())
						if (other != this && other.group == group) other.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
		internal protected override void OnCloned(Func<object, object> _Remap)
		{
			ToggleEvent copy = new ToggleEvent();
			copy.CopyFrom(onValueChanged, _Remap);
			onValueChanged = copy;
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public Vector2 normalizedPosition;
		public float verticalNormalizedPosition { get { return normalizedPosition.y; } set { normalizedPosition.y = value; } }
		public float horizontalNormalizedPosition { get { return normalizedPosition.x; } set { normalizedPosition.x = value; } }
	}
}
