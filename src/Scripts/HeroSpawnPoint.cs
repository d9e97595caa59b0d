/*
 * Spawns one hero from a HeroParty at this point when the scene starts, then removes the spawn
 * point. Start resolves the party, falling back to the HeroParty on PlayerInfo. It creates the
 * party member at m_partyMemberIndex or the override prefab, and copies this point's position and
 * rotation. It then scales the hero and sets its owner, exhaustion and starting damage. Finally it
 * broadcasts OnHeroSpawned with the hero stored under "hero". Awake deletes the EditorVisual
 * child, and OnValidate labels the point with its index.
 */
using UnityEngine;

[SelectionBase]
public class HeroSpawnPoint : MonoBehaviour
{
    public int m_partyMemberIndex;

    public HeroParty m_party;

    [Tooltip("Leave blank to pick the hero from the selected party or drag a prefab here to ovride the party member for this spawner")]
    public Hero m_heroPrefab;
    public int m_initialDamage;
    public bool m_startReady = true;
    public float m_scaleMultiplier = 1.0f;

    // Editor Stuff
    private void Awake()
    {
        Transform selectMeObject = transform.FindChild("EditorVisual");

        if (selectMeObject != null)
        {
            Destroy(selectMeObject.gameObject);
        }   
    }

    private void Start()
    {
        if(m_party == null)
        {
            m_party = PlayerInfo.Get().GetComponent<HeroParty>();

            if(m_party == null)
            {
                Debug.LogError("No HeroParty was assigned to spawn point " + gameObject.name + 
                               " and the humanPlayer assigned in game has no HeroParty to auto select");
                // Without a party nothing spawns, and this spawn point stays in the scene.
                return;
            }
        }

        Hero spawnedHero = null;
        if (m_heroPrefab != null)
        {
            spawnedHero = m_party.CreateHero(m_heroPrefab, m_partyMemberIndex);
        }
        else
        {
            spawnedHero = m_party.CreateHero(m_partyMemberIndex);
        }

        // When the party returns no hero for this index, the spawn point is removed and nothing
        // spawns.
        if (spawnedHero == null)
        {
            Destroy(gameObject);
            return;
        }

        spawnedHero.transform.position = transform.position;
        spawnedHero.transform.rotation = transform.rotation;
        // Multiplies the prefab's scale instead of replacing it, so 1.5 turns a scale of 2 into 3.
        spawnedHero.transform.localScale = spawnedHero.transform.localScale * m_scaleMultiplier;

        Character chr = spawnedHero.GetComponent<Character>();
        // The owner is the Player component on the same object as the party.
        chr.owner = m_party.GetComponent<Player>();

        if (!m_startReady)
        {
            chr.StartExhausted();
        }

        if (m_initialDamage > 0)
        {
            HealthComponent heroHealth = spawnedHero.GetComponent<HealthComponent>();
            heroHealth.SetInitialDamage(m_initialDamage);
        }

        GameEventArgs eventArgs = new GameEventArgs();
        eventArgs.Add("hero", spawnedHero);
        GameEventBroadcaster.Broadcast(GameEventTrigger.OnHeroSpawned, gameObject, eventArgs);

        Destroy(gameObject);
    }

    private void Update()
    {

    }

	private void OnValidate()
	{
        TextMesh text = GetComponentInChildren<TextMesh>();
        // Needs a TextMesh in a child; the label shows the party member index in the editor.
        text.text = m_partyMemberIndex.ToString();
	}
};
