// Stand-in for the Super Text Mesh asset (nothing is drawn): a component holding its text, color and size.
using UnityEngine;

public class SuperTextMesh : MonoBehaviour
{
	string m_text = "";
	public Color color = Color.white;
	public float size = 1f;

	public string text { get { return m_text; } set { m_text = value; } }
	public string Text { get { return m_text; } set { m_text = value; } }

	public void Rebuild() { }
}
