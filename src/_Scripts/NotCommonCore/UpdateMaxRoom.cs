using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UpdateMaxRoom : MonoBehaviour
{
	int m_maxRoom;
	Text m_text;

	// Use this for initialization
	void Start ()
	{
		m_text = GetComponent<Text>();
		m_maxRoom = PlayerInfo.Get().m_maxRoomUnlocked;
		m_text.text = "/" + m_maxRoom.ToString();
	}
	
	// Update is called once per frame
	void Update ()
	{
		int maxRoom = PlayerInfo.Get().m_maxRoomUnlocked;
		// Polls every frame but rebuilds the text only when the value changes.
		if(maxRoom != m_maxRoom)
		{
			m_maxRoom = maxRoom;
			m_text.text = "/" + m_maxRoom.ToString();
		}
	}
}
