/*
 * Drives a hero's ability button: charge fill, disabled overlay, highlight, and a one-time "fully
 * charged" animation. Assigning hero moves the event listeners from the old hero's
 * GameEventResponder to the new one and caches its Character and AbilityChargeComponent. The
 * listeners then refresh the visuals on charge, exhaust, unexhaust and activate events. Pressing
 * the button checks that a hero is assigned, not exhausted (unless the ability is a free action)
 * and fully charged, then fires OnActivate on the hero. In rooms up to m_disableAbilityLevel the
 * button starts disabled until EnableAbility is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAbilityComponent : MonoBehaviour {
    public Hero m_hero;
    /// <summary>
    /// Listeners are removed before the field changes because RemoveHeroEventListeners uses the
    /// cached responder of the previous hero. Assigning null only detaches.
    /// </summary>
    public Hero hero
    {
        get { return m_hero; }
        set
        {
            RemoveHeroEventListeners();
            m_hero = value;
            if (m_hero == null)
                return;

            Utility.GetRequiredComponent(m_hero.gameObject, ref m_character);
            Utility.GetRequiredComponent(m_hero.gameObject, ref m_charge);
            Utility.GetRequiredComponent(m_hero.gameObject, ref m_responder);

            SetupHeroEventListeners();

            UpdateInitialVisuals();
            UpdateVisuals();
        }
    }
    public AudioClip m_notReadyAudio;

    private Character m_character;
    private AbilityChargeComponent m_charge;
    private GameEventResponder m_responder;
    private GameObject m_chargeFill;
    private GameObject m_buttonObject;
    private GameObject m_buttonImage;
    private Button m_button;
    private GameObject m_disabledOverlay;
    private GameObject m_highlight;
    /// <summary>
    /// Set once the fully charged animation plays and reset by OnActivate, so each charge cycle
    /// shows it at most once.
    /// </summary>
    private bool m_hasShownFullyChargedFeedback = false;

    /// <summary>
    /// Child objects are found by name, so the prefab needs AbilityChargeFill, AbilityImage,
    /// AbilityButton, DisabledOverlay and Highlight children.
    /// </summary>
    void Awake () {
        Utility.GetRequiredChild(this.gameObject, "AbilityChargeFill", ref m_chargeFill);
        Utility.GetRequiredChild(this.gameObject, "AbilityImage", ref m_buttonImage);

        Utility.GetRequiredChild(this.gameObject, "AbilityButton", ref m_buttonObject);

        Utility.GetRequiredComponent(m_buttonObject, ref m_button);

        Utility.GetRequiredChild(this.gameObject, "DisabledOverlay", ref m_disabledOverlay);
        Utility.GetRequiredChild(this.gameObject, "Highlight", ref m_highlight);

        PlayerInfo playerInfo = PlayerInfo.Get();
        // Field initializers run before Awake, so m_disableAbilityLevel is already 2 here; room 2
        // or lower starts with the ability hidden.
        if (playerInfo.currentRoom <= m_disableAbilityLevel)
        {
            m_abilityDisabled = true;
            DisableAbility();
        }

	}

    void OnDestroy()
    {
        RemoveHeroEventListeners();
    }

    private bool m_abilityDisabled = false;
    private int m_disableAbilityLevel = 2;

    //Call these to control the ability button
    public void DisableAbility()
    {
        // Without listeners, the hero's events no longer update this button; the overlay is left
        // as it is.
        RemoveHeroEventListeners();

        m_chargeFill.SetActive(false);
        m_button.gameObject.SetActive(false);
        m_highlight.gameObject.SetActive(false);
    }

    public void EnableAbility()
    {
        // Re-subscribes to the hero, then shows the fill, button and highlight. It also clears the
        // disabled flag so that UpdateVisuals and the charged feedback work again.
        SetupHeroEventListeners();
        
        m_chargeFill.SetActive(true);
        m_button.gameObject.SetActive(true);
        m_highlight.gameObject.SetActive(true);
        m_disabledOverlay.SetActive(false);
        m_abilityDisabled = false;
    }

    void OnChargeChanged(GameObject source, GameEventArgs args)
    {
        UpdateVisuals();

        float chargePercent = 0.0f;
        // Read from the event args and used directly as the image fill amount.
        args.GetValue("chargePercent", ref chargePercent);

        Image image = m_chargeFill.GetComponent<Image>();
        if (image != null)
        {
            image.fillAmount = chargePercent;
        }        
    }

    void OnChargeComplete(GameObject source, GameEventArgs args)
    {
        ShowFullyChargedFeedback();
    }

    void OnExhaust(GameObject source, GameEventArgs args)
    {
        UpdateVisuals();
    }

    /// <summary>
    /// Recovering from exhaustion while already charged is another point at which to show the
    /// charged feedback.
    /// </summary>
    void OnUnexhaust(GameObject source, GameEventArgs args)
    {
        UpdateVisuals();

        if (!m_charge.IsCharging())
        {
            ShowFullyChargedFeedback();
        }
    }

    void OnDeath(GameObject source, GameEventArgs args)
    {
        // Removes only this component, so the button stops reacting to the dead hero while the UI
        // objects stay.
        Destroy(this);
    }

    void OnActivate(GameObject source, GameEventArgs args)
    {
        // Using the ability starts a new cycle, so the charged feedback may show again.
        m_hasShownFullyChargedFeedback = false;
        UpdateVisuals();
    }

    /// <summary>
    /// A hero with no activated ability list gets its button hidden.
    /// </summary>
    void UpdateInitialVisuals()
    {
        Image iconImage = m_buttonImage.GetComponent<Image>();
        LeveledAbilityList abilityList = m_hero.activatedAbilityList;
        if (abilityList != null)
        {
            iconImage.sprite = abilityList.m_abilityIcon;
        }
        else
        {
            m_buttonObject.SetActive(false);
        }
    }

    /// <summary>
    /// There are three outcomes. Charging, or no ability, shows neither overlay nor highlight.
    /// Exhausted with a non-free ability shows the overlay. Otherwise the highlight marks it ready.
    /// Nothing changes while disabled.
    /// </summary>
    void UpdateVisuals()
    {
        if (m_abilityDisabled)
        {
            return;
        }
        if (m_charge.IsCharging() || m_hero.activatedAbilityList == null)
        {
            m_disabledOverlay.SetActive(false);
            m_highlight.SetActive(false);
        }
        else
        {
            AbilityComponent loadedAbility = m_hero.activatedAbilityList.loadedAbility;
            if (m_character.isExhausted && !loadedAbility.freeAction)
            {
                m_disabledOverlay.SetActive(true);
                m_highlight.SetActive(false);
            }
            else
            {
                m_disabledOverlay.SetActive(false);
                m_highlight.SetActive(true);
            }
        }
    }

    //This is the function attached to the UI button.
    public void ActivateAbility()
    {
        // Checks run in order: hero missing, exhausted, still charging. Each failure shows its own
        // message at the button and plays the not-ready sound.
        Vector3 abilityButtonPosition = m_button.transform.position;

        if (m_hero == null)
        {
            ContextualFeedback.ShowMessage(abilityButtonPosition, ContextualFeedback.Message.AbilityHeroDead);
            AudioManager.PlaySound(m_notReadyAudio, 0.6f);
            return;
        }

        Character heroCharacter = m_hero.GetComponent<Character>();
        AbilityComponent loadedAbility = m_hero.activatedAbilityList.loadedAbility;
        if (heroCharacter.isExhausted && !loadedAbility.freeAction)
        {
            ContextualFeedback.ShowMessage(abilityButtonPosition, ContextualFeedback.Message.ExhaustedUnit);
            AudioManager.PlaySound(m_notReadyAudio, 0.6f);
            return;
        }

        AbilityChargeComponent heroAbilityCharge = m_hero.GetComponent<AbilityChargeComponent>();
        if (heroAbilityCharge.IsCharging())
        {
            ContextualFeedback.ShowMessage(abilityButtonPosition, ContextualFeedback.Message.AbilityNotReady);
            AudioManager.PlaySound(m_notReadyAudio, 0.6f);
            return;
        }

        // Fires on the hero's responder; this component also receives it through its own
        // OnActivate listener.
        m_responder.TriggerEvent(GameEventTrigger.OnActivate);
    }

    void ShowFullyChargedFeedback()
    {
        // Shown at most once per cycle, and never while disabled or when the hero has no ability.
        if (m_hasShownFullyChargedFeedback || m_abilityDisabled || m_hero.activatedAbilityList == null)
        {
            return;
        }

        PlayerInfo playerInfo = PlayerInfo.Get();
        // Early rooms skip the feedback outside the editor, so it still shows when testing in the
        // editor.
        if (playerInfo.currentRoom <= m_disableAbilityLevel && !Application.isEditor)
        {
            return;
        }

        AbilityComponent loadedAbility = m_hero.activatedAbilityList.loadedAbility;
        if (m_character.isExhausted && !loadedAbility.freeAction)
        {
            return;
        }

        // Adding LookAtMeAnimation is what plays the feedback.
        this.gameObject.AddComponent<LookAtMeAnimation>();

        m_hasShownFullyChargedFeedback = true;
    }

    /// <summary>
    /// Does nothing until a hero has supplied a responder.
    /// </summary>
    void RemoveHeroEventListeners()
    {
        if (m_responder == null)
        {
            return;
        }
        m_responder.StopListening(GameEventTrigger.OnChargeChanged, OnChargeChanged);
        m_responder.StopListening(GameEventTrigger.OnChargeComplete, OnChargeComplete);
        m_responder.StopListening(GameEventTrigger.OnExhaust, OnExhaust);
        m_responder.StopListening(GameEventTrigger.OnUnexhaust, OnUnexhaust);
        m_responder.StopListening(GameEventTrigger.OnActivate, OnActivate);
        m_responder.StopListening(GameEventTrigger.OnDeath, OnDeath);
    }

    /// <summary>
    /// Subscribes to the same six events that RemoveHeroEventListeners removes; the two lists must
    /// stay in step.
    /// </summary>
    void SetupHeroEventListeners()
    {
        if (m_responder == null)
        {
            return;
        }
        m_responder.StartListening(GameEventTrigger.OnChargeChanged, OnChargeChanged);
        m_responder.StartListening(GameEventTrigger.OnChargeComplete, OnChargeComplete);
        m_responder.StartListening(GameEventTrigger.OnExhaust, OnExhaust);
        m_responder.StartListening(GameEventTrigger.OnUnexhaust, OnUnexhaust);
        m_responder.StartListening(GameEventTrigger.OnActivate, OnActivate);
        m_responder.StartListening(GameEventTrigger.OnDeath, OnDeath);
    }

   
}
