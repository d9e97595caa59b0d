// Stand-in for Unity's UnityEngine.LayerMask (the engine is absent): Unity's built-in layers, other names get user layers from 8 on first ask.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		int m_Mask;
		static readonly Dictionary<string, int> s_layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
		static int s_nextLayer = 8;
		public static implicit operator int(LayerMask m) { return m.m_Mask; }
		public static implicit operator LayerMask(int i) { return new LayerMask { m_Mask = i }; }
		public static int NameToLayer(string name)
		{
			lock (s_layers)
			{
				int layer;
				if (!s_layers.TryGetValue(name, out layer))
				{
					if (s_nextLayer > 31) return -1;
					s_layers[name] = layer = s_nextLayer++;
				}
				return layer;
			}
		}
		public static int GetMask(params string[] names)
		{
			int mask = 0;
			foreach (string n in names) { int l = NameToLayer(n); if (l != -1) mask |= 1 << l; }
			return mask;
		}
	}
}
