// Stand-in for Unity UI (UnityEngine.UI, UnityEngine): text, images, buttons, canvas groups, scroll views, layout elements and TextMesh keep what is set; nothing is drawn.
namespace UnityEngine
{
	public enum TextAnchor { MiddleCenter = 4, MiddleRight = 5 }

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public TextAnchor alignment { get; set; }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;
	}

	/// <summary>
	/// An empty class in this stub, unlike Unity's Button, which has an onClick event.
	/// </summary>
	public class Button : Behaviour { }

	public class ScrollRect : Behaviour
	{
		/// <summary>
		/// This stub only stores the value, unlike Unity, where setting it scrolls the content to
		/// that position.
		/// </summary>
		public float horizontalNormalizedPosition { get; set; }
	}

	public class LayoutElement : Behaviour
	{
		public float minWidth { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
	}
}
