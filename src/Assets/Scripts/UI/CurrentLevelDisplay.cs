/*
 * At start, writes the localized text for the LEVEL key, uppercased, and the 1-based room number
 * into the attached SuperTextMesh; for example, currentRoom 0 shows as 1.
 */
using UnityEngine;

public class CurrentLevelDisplay : MonoBehaviour {

	void Start ()
    {
        PlayerInfo playerInfo = PlayerInfo.Get();
        int levelIndex = playerInfo.currentRoom + 1;
        string levelString = GetLocalization.GetString("LEVEL").ToUpper();

        GetComponent<SuperTextMesh>().Text = levelString + " " + levelIndex.ToString();
	}
}
