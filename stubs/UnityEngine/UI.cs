// Stand-in for UnityEngine.UI: the components the plug-in reads and writes. A clone keeps no runtime listeners,
// as in Unity.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Canvas : Behaviour { }

	public class Graphic : Behaviour
	{
		public Color color;
	}
	public class Image : Graphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		private Sprite m_OverrideSprite;
		/// <summary>As in Unity, the sprite shown: the override where one is set, else sprite.</summary>
		public Sprite overrideSprite { get => m_OverrideSprite ? m_OverrideSprite : sprite; set => m_OverrideSprite = value; }
		public Type type;
	}
	public class Text : Graphic
	{
		public string text = "";
		public Font font;
	}

	public class Selectable : Behaviour
	{
		public Image image => GetComponent<Image>();
	}
	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		internal override void OnCloned() => onClick = new ButtonClickedEvent();
	}
	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		internal override void OnCloned() => onValueChanged = new ToggleEvent();
	}

	public class GridLayoutGroup : Behaviour
	{
		public int constraintCount;
		public Vector2 cellSize;
		public Vector2 spacing;
	}
}
