/*
 * Drives a dialogue bubble: Show(text) writes the string into its SuperTextMesh and plays the
 * Animator's Show state, and Hide plays Hide. Both parts are optional. A missing text reference is
 * reported in Awake, and text is then skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryTextBubble : MonoBehaviour
{
	private Animator animationController;

	public SuperTextMesh m_textUiToEdit;

	//-------------------------------
	void Reset()
	{
		// Reset runs when the component is added or reset in the editor and picks up a text child
		// if there is one; the warning is logged either way.
		if (m_textUiToEdit == null)
		{
			m_textUiToEdit = gameObject.GetComponentInChildren<SuperTextMesh>();
		}

		Debug.LogWarning("You will need to add a Text child to the StoryTextBubble, or assign a reference for it to manipulate");
	}
	//-------------------------------
	void Awake()
	{
		if (m_textUiToEdit == null)
		{
			Debug.LogError("Won't be able to set text to StoryTextBubble " + gameObject.name + " because it doesn't have an assigend Text component to edit");
		}

		animationController = gameObject.GetComponent<Animator>();
	}
	//-------------------------------
	void Update()
	{
	}
	//-------------------------------
	public void Show(string text)
	{
		SetText(text);
		Show();
	}
	//-------------------------------
	public void Show()
	{
		if (animationController != null)
		{
			animationController.Play("Show");
		}
	}
	//-------------------------------
	public void Hide()
	{
		if (animationController != null)
		{
			animationController.Play("Hide");
		}
	}
	//-------------------------------
	public void SetText(string text)
	{
		if (m_textUiToEdit != null)
		{
			m_textUiToEdit.Text = text;
		}
	}
}
