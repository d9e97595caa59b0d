/*
 * On Start, hooks this object's Button, when found, to play m_clickSound at m_volume through
 * AudioManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonClickSound : MonoBehaviour {

	[SerializeField]
	public AudioClip m_clickSound;

	private Button m_button;
	public float m_volume = 1.0f;
	
	void Start() {

		if( Utility.GetRequiredComponent<Button>( gameObject, ref m_button ) ) {
			m_button.onClick.AddListener(PlayClickSound);
		}
	} 

	void PlayClickSound() {
		AudioManager.PlaySound(m_clickSound, m_volume);
	}
	
}
