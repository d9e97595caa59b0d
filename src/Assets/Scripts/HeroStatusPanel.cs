/*
 * Shows the hero for one party slot, chosen by m_index, with a portrait, a card colour, ability
 * and health widgets, and a greyed death state. Awake caches the required child objects,
 * subscribes to the party's hero-changed notifications and hides the panel until a hero is
 * assigned. OnHeroChanged(hero, index) ignores other slots and null heroes, moves the death
 * listener to the new hero's GameEventResponder and refreshes the children. OnDeath switches the
 * panel to its death look and unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroStatusPanel : MonoBehaviour
{
    public int m_index;
    public InGameCharacterSheet m_characterSheet;

    private Hero m_hero;
    public Hero targetHero
    {
        get
        {
            return m_hero;
        }
        // The setter routes through OnHeroChanged with this panel's own index, then stores the
        // value even when it is null.
        set
        {
            OnHeroChanged(value);
            m_hero = value;
        }
    }

    private GameObject m_portrait;
    private GameObject m_deathMask;
    private GameObject m_backing;
    private GameObject m_ability;
    private GameObject m_cardGradient;
    private HeroParty m_party;
    private GameEventResponder m_responder = null;

    void Awake()
    {
        Utility.GetRequiredChild(gameObject, "Portrait", ref m_portrait);
        Utility.GetRequiredChild(gameObject, "DeathMask", ref m_deathMask);
        Utility.GetRequiredChild(gameObject, "Backing", ref m_backing);
        Utility.GetRequiredChild(gameObject, "Ability", ref m_ability);
        Utility.GetRequiredChild(gameObject, "CardGradient", ref m_cardGradient);

        // Relies on PlayerInfo carrying a HeroParty when this Awake runs; without one the method
        // returns before subscribing or hiding the panel.
        m_party = PlayerInfo.Get().GetComponent<HeroParty>();
        if (m_party == null)
        {
            Debug.LogError("PlayerInfo must be activated before HeroStatusPanel");
            return;
        }

        m_party.AddOnHeroChangedListenter(OnHeroChanged);

        gameObject.SetActive(false);
    }

    void OnDeath(GameObject source, GameEventArgs args)
    {
        if (m_deathMask != null)
        {
            UIHealthComponent health = GetComponentInChildren<UIHealthComponent>();
            health.SetToZeroHealth();

            m_deathMask.SetActive(true);
            // The backing turns mid grey (100, 100, 100) to mark the hero as dead.
            m_backing.GetComponent<Image>().color = new Color32(100, 100, 100, 255);
            m_portrait.SetActive(false);
            m_ability.SetActive(false);
        }

        // Unsubscribing here makes the death look apply once; a newly assigned hero subscribes
        // again in OnHeroChanged.
        m_responder.StopListening(GameEventTrigger.OnDeath, OnDeath);
    }

    void OnDestroy()
    {
        if (m_responder != null)
        {
            m_responder.StopListening(GameEventTrigger.OnDeath, OnDeath);
        }
        m_party.RemoveOnHeroChangedListenter(OnHeroChanged);
    }

    public void UpdatePortraitVisual()
    {
        Image equippedComponent = m_portrait.GetComponent<Image>();
        equippedComponent.sprite = m_hero.m_portraitImage;
        // The portrait Image is hidden when the hero has no portrait sprite.
        equippedComponent.enabled = (equippedComponent.sprite != null);

        InventoryManager inventory = InventoryManager.Get();
        // The card colour comes from the HeroItem stored under the hero's object name.
        HeroItem item = inventory.GetItemInfo<HeroItem>(m_hero.name);

        Image slotBackground = m_cardGradient.GetComponent<Image>();
        slotBackground.color = item.m_heroColour;
    }

    public void OnCharacterSheetButtonPressed()
    {
        if (m_characterSheet == null)
        {
            return;
        }

        m_characterSheet.UpdateToNewHero(m_hero);
        m_characterSheet.gameObject.SetActive(true);
    }

    void OnHeroChanged(Hero currentHero)
    {
        // Passes this panel's own index, so only a null hero is filtered out.
        OnHeroChanged(currentHero, m_index);
    }

    void OnHeroChanged(Hero currentHero, int changedIndex)
    {
        if (changedIndex != m_index || currentHero == null)
        {
            return;
        }

        // Stops listening on the previous hero's responder before m_responder is replaced.
        if (m_responder != null)
        {
            m_responder.StopListening(GameEventTrigger.OnDeath, OnDeath);
        }
        m_hero = currentHero;
        gameObject.SetActive(true);
        Utility.GetRequiredComponent<GameEventResponder>(m_hero.gameObject, ref m_responder);

        UpdatePortraitVisual();

        UIAbilityComponent ability = GetComponentInChildren<UIAbilityComponent>();
        if (ability != null)
        {
            ability.hero = m_hero;
        }

        UIHealthComponent health = GetComponentInChildren<UIHealthComponent>();
        if (health != null)
        {
            health.hero = m_hero;
        }

        // Stopping before starting leaves exactly one subscription when the same hero is set
        // again.
        m_responder.StopListening(GameEventTrigger.OnDeath, OnDeath);
        m_responder.StartListening(GameEventTrigger.OnDeath, OnDeath);
    }

    /// <summary>
    /// Heroes are matched by object name. When several match, each one is applied in turn, so the
    /// last one found stays.
    /// </summary>
    public void FindHeroInScene(string heroName)
    {
        Hero[] heroes = FindObjectsOfType<Hero>();
        foreach (Hero hero in heroes)
        {
            if (hero.name == heroName)
            {
                OnHeroChanged(hero, m_index);
            }
        }
    }
}
