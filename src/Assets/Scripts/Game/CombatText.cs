/*
 * Shows a heal or damage number on a TextMesh, plays the Animator's "Pop" state once at start, and
 * removes its own object when SelfDestruct is called.
 */
using UnityEngine;

public class CombatText : MonoBehaviour {
	public Color m_healColour;
	public Color m_damageColour;
	private Animator m_animationController;

	private void Awake()
	{
	}
	// Use this for initialization
	void Start () {
		m_animationController = gameObject.GetComponent<Animator>();
		if (m_animationController != null)
		{
			m_animationController.Play("Pop");
			m_animationController = null;
		}
	}
	
	// Update is called once per frame
	void Update () {

	}

	public void SelfDestruct()
	{
		Destroy(gameObject);
	}

	public void SetAmount(int amount)
	{ 
		TextMesh textComponent = GetComponent< TextMesh >();
		// Negative amounts are damage, so -12 is shown as "12" in the damage colour; zero takes
		// the heal colour.
		if (amount < 0)
		{
			amount *= -1;
			textComponent.color = m_damageColour;
		}
		else
		{
			textComponent.color = m_healColour;
		}
		textComponent.text = amount.ToString();
	}
}
