/*
 * Checks event delivery through three paths: a GameEventResponder on an object, a
 * GameEventResponderProxy linked to it with LinkResponder, and the static GameEventBroadcaster
 * whose m_responder is the global responder on its own object. TriggerEvent and Broadcast reach
 * listeners added with StartListening. The test expects StopListening to end delivery, and the
 * first broadcaster to keep reaching its listeners after a second one is created.
 */
using StandIn;
using UnityEngine;
using Xunit;

public class GameEventTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so this reset gives every test a fresh engine
	/// state.
	/// </summary>
	public GameEventTests() { Engine.Reset(); }

	// Listeners get TriggerEvent's args; the broadcaster reaches global listeners; StopListening stops; a proxy forwards
	[Fact]
	public void RespondersDeliverStopAndForward()
	{
		GameObject bus = new GameObject("GameEventBroadcaster");
		GameEventResponder global = bus.AddComponent<GameEventResponder>();
		bus.AddComponent<GameEventBroadcaster>().m_responder = global;
		GameEventResponder hero = new GameObject("Hero").AddComponent<GameEventResponder>();
		GameEventResponderProxy proxy = new GameObject("Weapon").AddComponent<GameEventResponderProxy>();
		proxy.LinkResponder(hero);

		int damage = 0, turns = 0;
		UnityEngine.Events.UnityAction<GameObject, GameEventArgs> onDamage = (sender, args) => { int d = 0; args.GetValue("damage", ref d); damage += d; };
		hero.StartListening(GameEventTrigger.OnDamageTaken, onDamage);
		GameEventBroadcaster.StartListening(GameEventTrigger.OnStartTurn, (sender, args) => turns++);

		GameEventArgs hit = new GameEventArgs();
		hit.Add("damage", 7);
		proxy.TriggerEvent(GameEventTrigger.OnDamageTaken, proxy.gameObject, hit);
		GameEventBroadcaster.Broadcast(GameEventTrigger.OnStartTurn);
		hero.TriggerEvent(GameEventTrigger.OnDeath);
		Assert.Equal(7, damage);
		Assert.Equal(1, turns);

		hero.StopListening(GameEventTrigger.OnDamageTaken, onDamage);
		hero.TriggerEvent(GameEventTrigger.OnDamageTaken, null, hit);
		// Still 7: the removed listener no longer adds the hit's damage.
		Assert.Equal(7, damage);

		// a second broadcaster (a reloaded scene's) goes; the first still reaches its listeners
		new GameObject("GameEventBroadcaster").AddComponent<GameEventBroadcaster>();
		Engine.Frame();
		GameEventBroadcaster.Broadcast(GameEventTrigger.OnStartTurn);
		Assert.Equal(2, turns);
	}
}
