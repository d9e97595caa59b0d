using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class BoardTests
{
	public BoardTests() { Engine.Reset(); }

	// A board piece under the Room at a world point, asleep until Wake so its fields are set first, as a scene holds it
	static GameObject Piece(string name, float x, float y)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(Room.Get().transform);
		go.transform.position = new Vector3(x, y, 0f);
		return go;
	}

	static GameObject EnemyPrefab(string name)
	{
		GameObject p = Engine.Prefab(name);
		p.layer = LayerMask.NameToLayer("Enemy");
		p.AddComponent<Rigidbody2D>().drag = 2f;
		p.AddComponent<CircleCollider2D>();
		p.AddComponent<GameEventResponder>();
		p.AddComponent<Character>();
		p.AddComponent<HealthComponent>().m_maxHealth = 20;
		p.AddComponent<MovementComponent>();
		p.AddComponent<Enemy>();
		Engine.Prefab("Head", p).AddComponent<HeadNode>();
		Engine.Prefab("Weapon", p).AddComponent<WeaponNode>();
		return p;
	}

	// The human flicks every hero; the enemy plays; the turn comes back (two turn ends)
	static void PlayRound(BattleRoom room)
	{
		Game game = room.game;
		foreach (Character hero in room.heroes)
		{
			Vector2 at = room.ScreenPoint(hero);
			BattleRoom.Drag(at, at + new Vector2(0f, -200f));
			Engine.Run(0.1f);
		}
		Assert.True(Engine.RunUntil(() => game.currentPlayer == game.enemyPlayer, 20f));
		Assert.True(Engine.RunUntil(() => game.currentPlayer == game.humanPlayer, 30f));
	}

	// B9: spawners count their units as enemies and hold the victory while pending; a TransitionSpawner moves its unit in
	// while it blocks the turn; a Spawner brings its unit after its turns; with no object to spawn, the blocker still ends
	[Fact]
	public void SpawnersBringTheirUnitsAndHoldGameOver()
	{
		BattleRoom room = BattleRoom.Load(1);
		Game game = room.game;
		room.Begin();
		GameObject imp = EnemyPrefab("Imp"), orc = EnemyPrefab("Orc");
		GameObject a = Piece("Spawner", -5f, -8f), b = Piece("TransitionSpawner", 0f, -8f), c = Piece("RandomSpawner", 5f, -8f), d = Piece("EmptySpawner", 5f, 8f);
		Spawner spawner = a.AddComponent<Spawner>();
		spawner.m_objectToSpawn = imp;
		TransitionSpawner transition = b.AddComponent<TransitionSpawner>();
		transition.m_numTurnsToSpawn = 1;
		transition.m_objectToSpawn = orc;
		RandomSelectionSpawner random = c.AddComponent<RandomSelectionSpawner>();
		random.m_autoSpawn = false;
		random.m_randomObjectsToChooseFrom = new[] { imp, orc };
		TransitionSpawner empty = d.AddComponent<TransitionSpawner>();
		empty.m_autoSpawn = false;
		foreach (GameObject go in new[] { a, b, c, d }) go.SetActive(true);
		Engine.Frame();
		Assert.Equal(4, Room.Get().numberOfEnemies);

		room.enemies[0].GetComponent<HealthComponent>().Kill();
		Engine.Run(0.5f);
		Assert.Equal(Game.Result.None, game.result);

		random.SpawnObject(); // as the scene's event calls it
		empty.SpawnObject();
		Character arrived = game.enemyPlayer.characters.Last();
		Assert.Same(Room.Get().transform, arrived.transform.parent);
		Assert.True(arrived.isExhausted);
		Assert.True(game.IsCurrentlyTurnBlocking(c) && game.IsCurrentlyTurnBlocking(d));
		Assert.False(arrived.GetComponent<Collider2D>().enabled);
		Engine.Run(1.1f);
		Assert.False(game.IsCurrentlyTurnBlocking(c) || game.IsCurrentlyTurnBlocking(d));
		Assert.Equal(new Vector3(5f, -8f, 0f), arrived.transform.position);
		Assert.True(arrived.GetComponent<Collider2D>().enabled);
		Assert.True(c == null && d == null);

		PlayRound(room);
		Assert.True(a == null && b == null);
		Character[] spawned = game.enemyPlayer.characters.Where(e => !e.IsDead()).ToArray();
		Assert.Equal(new[] { "Imp(Clone)", "Orc(Clone)" }, spawned.Select(e => e.name).Skip(1).OrderBy(n => n));
		Assert.All(spawned, e => Assert.Same(Room.Get().transform, e.transform.parent));
		Assert.Equal(Game.State.InProgress, game.state);
		foreach (Character e in spawned) e.GetComponent<HealthComponent>().Kill();
		Assert.True(Engine.RunUntil(() => game.state == Game.State.GameOver, 5f));
		Assert.Equal(Game.Result.Victorious, game.result);

		// ObjectSpawner: ejects a copy at every interval under itself, keeping at most its maximum
		GameObject ball = Engine.Prefab("Ball");
		ball.AddComponent<Rigidbody>();
		ObjectSpawner objects = new GameObject("ObjectSpawner").AddComponent<ObjectSpawner>();
		objects.m_objectToSpawn = ball;
		objects.m_maxNumberOfObjects = 2;
		objects.m_ejectionForce = 10f;
		objects.m_timeBetweenSpawns = 0.2f;
		Engine.Run(0.7f);
		Assert.Equal(2, objects.transform.childCount);
		Assert.All(objects.GetComponentsInChildren<Rigidbody>(), r => Assert.NotEqual(Vector3.zero, r.velocity));
		Assert.Empty(Engine.Exceptions);
	}
}
