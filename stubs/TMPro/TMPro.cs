// Stand-in for TextMesh Pro (TMPro; nothing is drawn): text components that hold their text; color comes from UnityEngine.UI.Graphic.
namespace TMPro
{
	public abstract class TMP_Text : UnityEngine.UI.Graphic
	{
		string m_text = "";
		public string text { get { return m_text; } set { m_text = value; } }
	}

	public class TextMeshPro : TMP_Text { }

	public class TextMeshProUGUI : TMP_Text { }
}
