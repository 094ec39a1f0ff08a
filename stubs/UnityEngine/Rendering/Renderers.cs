// The engine stand-in: renderers and meshes, kept as plain data (nothing is drawn).
namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial;
		public string sortingLayerName = "Default";
		public int sortingLayerID;
		public int sortingOrder;
		public bool receiveShadows = true;
		public bool useLightProbes = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
		public Rendering.ReflectionProbeUsage reflectionProbeUsage = Rendering.ReflectionProbeUsage.BlendProbes;

		/// <summary>World bounds: the sprite's or mesh's local bounds moved to the object's position and scale.</summary>
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds();
				Vector3 scale = transform.lossyScale;
				// Rotation is ignored for the size: a 2 x 1 mesh turned 90 degrees still gets a 2
				// x 1 box here, where Unity's world bounds would enclose the turned mesh as 1 x 2.
				Vector3 size = new Vector3(local.size.x * Mathf.Abs(scale.x), local.size.y * Mathf.Abs(scale.y), local.size.z * Mathf.Abs(scale.z));
				return new Bounds(transform.TransformPoint(local.center), size);
			}
		}

		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.LocalBounds();
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		internal override Bounds LocalBounds()
		{
			return sprite != null ? sprite.bounds : base.LocalBounds();
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector2[] m_UV = new Vector2[0];
		int[] m_Triangles = new int[0];

		/// <summary>A copy, as the engine hands out.</summary>
		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
		}

		public Bounds bounds
		{
			get
			{
				if (m_Vertices.Length == 0)
					return new Bounds(Vector3.zero, Vector3.zero);
				Vector3 min = m_Vertices[0], max = m_Vertices[0];
				foreach (Vector3 v in m_Vertices)
				{
					min = Vector3.Min(min, v);
					max = Vector3.Max(max, v);
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	/// <summary>A sprite: a name and a size in world units (blank placeholders are 1 x 1).</summary>
	public class Sprite : Object
	{
		public Sprite() { }

		public Vector2 size = Vector2.one;

		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f)); } }
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>Takes the size from PNG or JPEG data; false for anything else.</summary>
		public bool LoadImage(byte[] data)
		{
			// Only the width and height are read from the header and no pixels are decoded, unlike
			// Unity, which loads the image into the texture.
			if (data == null || data.Length < 4)
				return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 8 < data.Length; i++)
				{
					if (data[i] == 0xFF && (data[i + 1] == 0xC0 || data[i + 1] == 0xC2))
					{
						height = (data[i + 5] << 8) | data[i + 6];
						width = (data[i + 7] << 8) | data[i + 8];
						break;
					}
				}
				return true;
			}
			return false;
		}
	}

	public class Material : Object
	{
		readonly System.Collections.Generic.Dictionary<string, float> m_Floats = new System.Collections.Generic.Dictionary<string, float>();

		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			foreach (var pair in source.m_Floats)
				m_Floats[pair.Key] = pair.Value;
		}

		public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }
	}
}

namespace UnityEngine.Rendering
{
	/// <summary>
	/// Unity also has TwoSided and ShadowsOnly, which are missing here.
	/// </summary>
	public enum ShadowCastingMode { Off = 0, On = 1 }
	/// <summary>
	/// Unity's BlendProbesAndSkybox, value 2, is missing here.
	/// </summary>
	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, Simple = 3 }
}
