// Stand-in for Unity's Renderer, MeshRenderer, SpriteRenderer, Sprite, Material, MaterialPropertyBlock, TextMesh, ParticleSystem, Canvas and CanvasRenderer (the engine is absent): plain holders, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		internal Renderer m_owner;
		public Color color { get; set; } = Color.white;
		internal Material() { }
		/// <summary>
		/// This copy carries only color and name, while Unity's copy constructor also carries the
		/// shader and every other property.
		/// </summary>
		internal Material(Material source) { color = source.color; name = source.name; }
	}

	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
		public void SetColor(string name, Color value) { m_values[name] = value; }
		public void SetFloat(string name, float value) { m_values[name] = value; }
	}

	public class Sprite : Object { }

	public class Renderer : Component
	{
		Material m_material;
		Dictionary<string, object> m_properties;
		public bool enabled { get; set; } = true;
		public Bounds bounds { get; set; }
		// as in Unity, the first get makes an instance of the material owned by this renderer
		public Material material
		{
			get
			{
				if (m_material == null || m_material.m_owner != this)
					m_material = m_material == null ? new Material() : new Material(m_material);
				m_material.m_owner = this;
				return m_material;
			}
			set { m_material = value; }
		}
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.m_values.Clear();
			if (m_properties != null) foreach (var p in m_properties) dest.m_values[p.Key] = p.Value;
		}
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_properties = properties == null ? null : new Dictionary<string, object>(properties.m_values);
		}
	}

	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer { }

	public class TextMesh : Component
	{
		public string text { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class ParticleSystem : Component
	{
		internal bool isPlaying;
		internal MinMaxCurve m_startSize = 1f;
		internal float m_radius = 1f;
		public MainModule main { get { return new MainModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }
		public void Play() { foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.isPlaying = true; }
		public void Stop() { foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.isPlaying = false; }

		public struct MainModule
		{
			readonly ParticleSystem m_system;
			internal MainModule(ParticleSystem system) { m_system = system; }
			public MinMaxCurve startSize { get { return m_system.m_startSize; } set { m_system.m_startSize = value; } }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_system;
			internal ShapeModule(ParticleSystem system) { m_system = system; }
			public float radius { get { return m_system.m_radius; } set { m_system.m_radius = value; } }
		}

		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}
	}

	public class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
	}

	public class CanvasRenderer : Component { }
}
