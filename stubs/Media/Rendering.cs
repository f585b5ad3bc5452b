// Stand-in for Unity's rendering types (UnityEngine): renderers, materials, textures, sprites, cameras and lights keep their settings; nothing is drawn.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1 }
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
		/// <summary>Copies from RenderTexture.active; nothing was drawn there, so the texture stays blank.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		/// <summary>The texture ReadPixels reads from.</summary>
		public static RenderTexture active { get; set; }
	}

	public sealed class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
	}

	public class Camera : Behaviour
	{
		/// <summary>Where Render draws: a texture, or the screen when null.</summary>
		public RenderTexture targetTexture { get; set; }
		/// <summary>Nothing is drawn: the target stays blank.</summary>
		public void Render() { }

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
