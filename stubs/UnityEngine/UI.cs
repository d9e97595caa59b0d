// Stand-in for Unity's UnityEngine.UI graphics and controls (the engine is absent): plain holders, nothing is drawn; Button.onClick is a real UnityEvent.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Image : Graphic
	{
		float m_fillAmount = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		/// <summary>
		/// Unity's Slider clamps value to its minValue and maxValue range and raises
		/// onValueChanged; this stub stores any float as given and raises nothing.
		/// </summary>
		public float value { get; set; }
	}

	public class InputField : Selectable
	{
		public string text { get; set; } = "";
	}

	public class GridLayoutGroup : MonoBehaviour
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
	}
}

namespace UnityEngine.EventSystems
{
	internal class EventSystemsNamespace { }
}
