/*
 * Lets a scene object start the game through Game's StartGame.
 */
using UnityEngine;

public class BeginGameDelegate : MonoBehaviour
{
	
    public void BeginGame()
    {
        Game.Get().StartGame();
    }
}
