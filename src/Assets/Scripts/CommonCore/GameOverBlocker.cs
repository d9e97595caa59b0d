/*
 * Registers this object as a game blocker while it exists, adding it in Awake and removing it on
 * destroy.
 */
using UnityEngine;

public class GameOverBlocker : MonoBehaviour
{
	void Awake()
	{
		Game game = Game.Get();
		game.AddGameBlocker( gameObject );
	}

	void OnDestroy()
	{
		Game.Get().RemoveGameBlocker( gameObject );
	}
}
