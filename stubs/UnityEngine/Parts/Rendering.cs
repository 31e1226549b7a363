// Stand-in for Unity rendering assets and components (Material, Sprite, SpriteRenderer, MeshRenderer, SpriteAtlas, ParticleSystem, TextAsset): data only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset() : this("") { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public class Material : Object
	{
		private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

		public Material(Material source)
		{
			if (source is null) return;
			name = source.name;
			foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
			foreach (var kv in source._scales) _scales[kv.Key] = kv.Value;
		}

		public void SetFloat(string name, float value) => _floats[name] = value;
		public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;
		public void SetTextureScale(string name, Vector2 scale) => _scales[name] = scale;
	}

	public class Sprite : Object
	{
		public Rect rect { get; internal set; }
	}

	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material m_Material;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public Material sharedMaterial { get => m_Material; set => m_Material = value; }
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Color m_Color = Color.white;
		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public Color color { get => m_Color; set => m_Color = value; }

		public Bounds bounds
		{
			get
			{
				var r = m_Sprite != null ? m_Sprite.rect : new Rect(0, 0, 0, 0);
				// These bounds use a fixed 100 pixels per unit centred on the position and ignore
				// transform scale, unlike Unity, which uses the sprite's own pixels per unit,
				// pivot and the transform.
				return new Bounds(transform.position, new Vector3(r.width / 100f, r.height / 100f, 0f));
			}
		}
	}

	public class ParticleSystem : Component
	{
		[Serializable]
		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct EmissionModule
		{
			internal ParticleSystem system;
			public MinMaxCurve rateOverTime { get => system.m_RateOverTime; set => system.m_RateOverTime = value; }
		}

		[SerializeField] private MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
		public EmissionModule emission => new EmissionModule { system = this };
		/// <summary>
		/// An empty body, unlike Unity, where Play starts emitting particles.
		/// </summary>
		public void Play() { }
	}
}

namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
		internal readonly List<Sprite> sprites = new List<Sprite>();
		/// <summary>
		/// The stored sprite itself comes back here, unlike Unity, which returns a clone.
		/// </summary>
		public Sprite GetSprite(string name) => sprites.Find(s => s != null && s.name == name);
	}
}

namespace UnityEngine
{
	public static partial class Host
	{
		// the host's: a blank 100x100 placeholder
		public static Sprite Sprite(string name) => new Sprite { name = name, rect = new Rect(0, 0, 100, 100) };

		// the host's
		public static U2D.SpriteAtlas SpriteAtlas(params Sprite[] sprites)
		{
			var atlas = new U2D.SpriteAtlas();
			atlas.sprites.AddRange(sprites);
			return atlas;
		}
	}
}
