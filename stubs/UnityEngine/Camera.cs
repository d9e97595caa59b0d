// Stand-in for Unity's Camera and Screen (the engine is absent): an orthographic camera; screen, viewport and world conversions from its transform, orthographicSize and the Screen size. Nothing renders.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		const float Near = 0.3f;
		public float orthographicSize { get; set; } = 5f;

		public static Camera main
		{
			get
			{
				foreach (Camera c in StandIn.Engine.Live<Camera>()) if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		/// <summary>
		/// The aspect always comes from Screen here, while a Unity camera's aspect and viewport
		/// rect can be set apart from the screen.
		/// </summary>
		float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(l.x / (2f * HalfWidth) + 0.5f, l.y / (2f * orthographicSize) + 0.5f, l.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }

		public Ray ViewportPointToRay(Vector3 position)
		{
			Quaternion r = transform.rotation;
			Vector3 o = transform.position + r * new Vector3((position.x - 0.5f) * 2f * HalfWidth, (position.y - 0.5f) * 2f * orthographicSize, Near);
			return new Ray(o, r * Vector3.forward);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 1080;
		public static int height { get; internal set; } = 1920;
	}
}
