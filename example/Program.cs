// The start: plays one battle room of the game on the Unity stand-in. Each line of standard input is a drag
// "x1 y1 x2 y2" in screen pixels: a finger down on a hero, moved and lifted; the hero is flicked toward the lift point.
using System;
using System.Linq;
using StandIn;
using UnityEngine;

static class Program
{
	static void Main()
	{
		BattleRoom room = BattleRoom.Load();
		Game game = room.game;
		foreach (Character c in room.heroes.Concat(room.enemies)) Watch(c);
		GameEventBroadcaster.StartListening(GameEventTrigger.OnStartPlayerTurn, (s, a) => Console.WriteLine("-- your turn (round " + (game.numberOfTurns / 2 + 1) + ")"));
		GameEventBroadcaster.StartListening(GameEventTrigger.OnStartEnemyTurn, (s, a) => Console.WriteLine("-- enemy turn"));
		room.Begin();
		Console.WriteLine("Screen " + Screen.width + "x" + Screen.height + ". Type a drag per line: x1 y1 x2 y2 (from a hero toward where to flick it).");
		ShowBoard(room);

		string line;
		while (game.state != Game.State.GameOver && (line = Console.ReadLine()) != null)
		{
			float[] p = line.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(t => float.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
			if (p.Length != 4 || p.Any(float.IsNaN))
			{
				Console.WriteLine("Can't read \"" + line + "\": type four numbers, x1 y1 x2 y2, e.g. a hero's screen point and a point toward an enemy.");
				continue;
			}
			BattleRoom.Drag(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]));
			// run until the pucks rest and, once the party is spent, until the enemy has played and it is our turn again
			Engine.RunUntil(() => game.state == Game.State.GameOver || !game.arePucksMoving && game.AreAllBodiesAtRest()
				&& game.currentPlayer == game.humanPlayer && !game.humanPlayer.AreAllCharactersExhausted(), 60f);
			Engine.Run(0.5f);
			ShowBoard(room);
		}
		Console.WriteLine(game.state == Game.State.GameOver ? "Result: " + game.result : "End of input: the battle is unfinished.");
	}

	static void Watch(Character c)
	{
		GameEventResponder responder = c.GetComponent<GameEventResponder>();
		HealthComponent health = c.GetComponent<HealthComponent>();
		responder.StartListening(GameEventTrigger.OnDamageTaken, (s, a) =>
		{
			int damage = 0;
			a.GetValue("damage", ref damage);
			Console.WriteLine("   " + c.name + " is hit for " + damage + ", health " + health.currentHealth + "/" + health.maxHealth);
		});
		responder.StartListening(GameEventTrigger.OnDeath, (s, a) => Console.WriteLine("   " + c.name + " dies"));
	}

	static void ShowBoard(BattleRoom room)
	{
		foreach (Character c in room.heroes.Concat(room.enemies).Where(c => c != null && !c.IsDead()))
		{
			Vector2 screen = room.ScreenPoint(c);
			Console.WriteLine(string.Format("   {0,-8} at screen ({1:0}, {2:0}), health {3}{4}", c.name, screen.x, screen.y,
				c.GetComponent<HealthComponent>().currentHealth, c.isExhausted ? ", exhausted" : ""));
		}
	}
}
