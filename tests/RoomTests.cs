/*
 * Loads a battle room, starts it and flicks every hero, then waits for the enemy's turn and for
 * control to come back. Along the way it checks the game state, the current player, hero and enemy
 * exhaustion, the mass of one hero's body and the order of the broadcast turn events.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class RoomTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so the shared static world is reset before every
	/// test method.
	/// </summary>
	public RoomTests() { Engine.Reset(); }

	// The room starts with the human's turn; once every hero is flicked and the pucks rest, the enemy's AI
	// plays its turn and the turn comes back, counted; PhysicsOverrideComponent switches mass on and off turn
	[Fact]
	public void RoomStartsAndTurnsPassBackAndForth()
	{
		BattleRoom room = BattleRoom.Load();
		Game game = room.game;
		var events = new List<GameEventTrigger>();
		// Each foreach iteration has its own t, so every listener records the trigger it was
		// registered for.
		foreach (GameEventTrigger t in new[] { GameEventTrigger.OnStartGame, GameEventTrigger.OnStartPlayerTurn, GameEventTrigger.OnEndPlayerTurn, GameEventTrigger.OnStartEnemyTurn, GameEventTrigger.OnEndEnemyTurn })
			GameEventBroadcaster.StartListening(t, (s, a) => events.Add(t));
		Assert.Equal(4, room.heroes.Count);
		Assert.Equal(Game.State.NotStarted, game.state);

		room.Begin();
		Assert.Equal(Game.State.InProgress, game.state);
		Assert.Same(game.humanPlayer, game.currentPlayer);
		Assert.All(room.heroes, h => Assert.False(h.isExhausted));
		Assert.Equal(new[] { GameEventTrigger.OnStartGame, GameEventTrigger.OnStartPlayerTurn }, events);
		Rigidbody2D body = room.heroes[0].GetComponent<Rigidbody2D>();
		Assert.Equal(1f, body.mass);

		foreach (Character hero in room.heroes)
		{
			Vector2 at = room.ScreenPoint(hero);
			// The flick is a drag 200 pixels straight down from the hero's screen point, with 0.1
			// seconds run between heroes.
			BattleRoom.Drag(at, at + new Vector2(0f, -200f));
			Engine.Run(0.1f);
		}
		// RunUntil must report the condition met within its limit, 20 here and 30 for the return
		// of the turn.
		Assert.True(Engine.RunUntil(() => game.currentPlayer == game.enemyPlayer, 20f));
		Assert.Equal(3f, body.mass);
		Assert.True(Engine.RunUntil(() => game.currentPlayer == game.humanPlayer, 30f));
		// One full exchange, the human's turn and the enemy's, leaves the count at 2.
		Assert.Equal(2, game.numberOfTurns);
		Assert.All(room.enemies, e => Assert.True(e.isExhausted));
		Assert.All(room.heroes, h => Assert.False(h.isExhausted));
		Assert.Equal(1f, body.mass);
		Assert.Equal(new[] { GameEventTrigger.OnStartGame, GameEventTrigger.OnStartPlayerTurn, GameEventTrigger.OnEndPlayerTurn,
			GameEventTrigger.OnStartEnemyTurn, GameEventTrigger.OnEndEnemyTurn, GameEventTrigger.OnStartPlayerTurn }, events);
		Assert.Empty(Engine.Exceptions);
	}
}
