/*
 * Button handlers for the in-game menu: restart the current room through Room, or return to the
 * main menu through AppController.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameMenus : MonoBehaviour
{
    public void RestartLevelFromButton()
    {
        Room room = Room.Get().GetComponent<Room>();
        room.RestartRoom();
    }

    public void TransitionToMainMenu()
    {
        ReturnToMainMenu();
    }

    public void ReturnToMainMenu()
    {
        AppController.Get().ReturnToMainMenu();
    }
}
