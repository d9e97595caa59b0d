/*
 * Shows PlayerInfo's current room in an InputField. When the field is edited, it sets the room to
 * the typed number and ignores text that is not an integer.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputCurrentRoom : MonoBehaviour {

	InputField 		m_inputBox;

	
	// Use this for initialization
	void Start () {
		
		m_inputBox = GetComponent<InputField>();

		m_inputBox.text = PlayerInfo.Get().currentRoom.ToString();
	}
	
	public void InputCurrentRoomIndex( string value )
	{
		int intVal;
		bool parseResult = int.TryParse( value, out intVal );

		if( parseResult ){
			int roomIndex = PlayerInfo.Get().SetCurrentRoomIndex( intVal );
			// Shows the index SetCurrentRoomIndex returns, not the typed value.
			m_inputBox.text = roomIndex.ToString();
		}
	}
}
