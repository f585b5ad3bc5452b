// Stand-in for Unity's rendering types (UnityEngine): renderers, materials, textures, sprites, cameras and lights keep their settings; nothing is drawn.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
	public class Material : Object
	{
		/// <summary>The renderer that made this copy through <see cref="Renderer.material"/>, if any.</summary>
		internal Renderer instanceOf;
		public Texture mainTexture { get; set; }
		public Material() { }
		public Material(Material source) { name = source.name; mainTexture = source.mainTexture; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public Material sharedMaterial { get; set; }

		/// <summary>As in Unity, reading it gives this renderer its own copy of the shared material first.</summary>
		public Material material
		{
			get
			{
				if (sharedMaterial == null || sharedMaterial.instanceOf != this)
					sharedMaterial = new Material(sharedMaterial ?? new Material()) { name = (sharedMaterial == null ? "Default-Material" : sharedMaterial.name) + " (Instance)", instanceOf = this };
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer { }
	public class LineRenderer : Renderer { }

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public static class ScreenCapture
	{
		/// <summary>The game view as a blank texture (nothing is drawn), Screen.width wide and square: the stand-in Screen has no height.</summary>
		public static Texture2D CaptureScreenshotAsTexture() { return new Texture2D(Screen.width, Screen.width); }
	}

	public class Camera : Behaviour
	{
		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}
	}

	public class Light : Behaviour { }
}
