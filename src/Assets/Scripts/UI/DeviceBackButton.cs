using UnityEngine;
using UnityEngine.UI;

public class DeviceBackButton : MonoBehaviour
{
	private Button m_targetButton;

	// Use this for initialization
	void Start ()
	{
		Utility.GetRequiredComponent<Button> (this.gameObject, ref m_targetButton);
	}

	// Update is called once per frame
	void Update () {
		// In Unity the Android back key reports as Escape. The click fires only while the button
		// is interactable, the same as a tap.
		if(Input.GetKeyUp (KeyCode.Escape) && m_targetButton.interactable)
		{
			m_targetButton.onClick.Invoke ();
		}
	}
}
