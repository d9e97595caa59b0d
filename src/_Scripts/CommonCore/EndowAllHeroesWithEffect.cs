/*
 * Gives each hero found in this room at Start a copy of an effect prefab, parented to the hero.
 * Heroes announced later through OnHeroSpawned get one too. The listener is removed on destroy.
 */
using UnityEngine;

public class EndowAllHeroesWithEffect : MonoBehaviour
{
	public Effect m_effectPrefab;
	Room m_room;

	void Start()
	{
		Utility.GetRequiredComponent<Room>( gameObject, ref m_room, string.Empty );
		Hero[] heroes = m_room.GetComponentsInChildren<Hero>();
		foreach( Hero hero in heroes )
		{
			// The prefab's own position acts as an offset from the hero, and the prefab's rotation
			// is kept as is.
			Instantiate( m_effectPrefab, hero.transform.position + m_effectPrefab.transform.position, m_effectPrefab.transform.rotation, hero.transform );
		}
		GameEventBroadcaster.StartListening( GameEventTrigger.OnHeroSpawned, OnHeroSpawned );
	}

	void OnHeroSpawned( GameObject source, GameEventArgs args )
	{
		// Events with no args, or with no "hero" value, are ignored.
		if( args == null )
			return;
		Hero newHero = null;
		args.GetValue( "hero", ref newHero );
		if( newHero == null )
			return;
		Instantiate( m_effectPrefab, newHero.transform.position + m_effectPrefab.transform.position, m_effectPrefab.transform.rotation, newHero.transform );	
	}

	void OnDestroy()
	{
		GameEventBroadcaster.StopListening( GameEventTrigger.OnHeroSpawned, OnHeroSpawned );
	}
}
