/*
 * Plays its Animator's Show or Hide state after Show or Hide flips the showing flag; repeated
 * calls in the same state are ignored.
 */
using UnityEngine;

public class StoryPanel : MonoBehaviour
{
	private Animator m_animationController;
	private bool m_hasChanged;
	private bool m_isShowing;

	void Awake()
	{
		m_animationController = gameObject.GetComponent<Animator>();
	}
	//-------------------------------
	void Update()
	{
		//Don't bother if the animation controller isn't assigned
		if (m_animationController == null)
		{
			return;
		}

		if (m_hasChanged)
		{
			if (m_isShowing)
			{
				m_animationController.Play("Show");
			}
			else
			{
				m_animationController.Play("Hide");
			}
		}
	}
	//-------------------------------
	public void Show()
	{
		if (!gameObject.activeSelf)
		{
			// Show reactivates an inactive object first, so its Update runs and the animation can
			// play.
			gameObject.SetActive(true);
		}

		if (m_isShowing)
		{
			return;
		}

		m_isShowing = true;
		m_hasChanged = true;
	}
	//-------------------------------
	public void Hide()
	{
		if (!m_isShowing)
		{
			return;
		}

		m_isShowing = false;
		m_hasChanged = true;
	}
}
