// Stand-in for PigeonCoopToolkit's Better Trails TrailRenderer_Base (nothing is drawn): a component holding whether it emits.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
	public class TrailRenderer_Base : MonoBehaviour
	{
		public bool Emit { get; set; }
	}
}
