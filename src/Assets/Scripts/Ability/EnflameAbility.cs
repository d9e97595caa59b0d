using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// When this character collides with an ally, this gives the ally a bonus damage buff or renews one
/// it already has. The validity window can block it. A sound plays only when a buff is applied or
/// renewed.
/// </summary>
public class EnflameAbility : MonoBehaviour
{
    public enum ValidityWindow
    {
        OnlyWhenAllyUnexhausted,
        OnlyDuringTurn,
        Always
    }

    public BonusDamageBuff m_bonusDamageEffect;

    public bool m_topUpable;                // Does adding another instance of this reset the duration or add onto the dupration?
    public bool m_stackable;                // Does adding another instance of this add a second instance of this, or just leave one version active?

    public ValidityWindow m_validityWindow; // When is this ability allowed to apply an effect to an ally?
    public AudioClip m_applyEnflameAudio;

    private AbilityComponent m_ability;         // The ability component attached to our ability
    private Character m_abilityCharacter;       // The character this ability is attached to
    private GameEventResponder m_responder;     // This responds to and triggers events
    
    // Start is called before the first frame update
    void Start()
    {
        // This reports an error if there isn't an AbilityComponent in an object attached to an ability
        Utility.GetRequiredComponent(gameObject, ref m_ability);

        // Grab the required components I'll need later
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_abilityCharacter);
        // The responder is read from the character, the parent, so these are the character's
        // collision events, not the ability object's.
        Utility.GetRequiredComponent(m_abilityCharacter.gameObject, ref m_responder);

        // Start Listening to events
        m_responder.StartListening(GameEventTrigger.OnCollideWithAlly, OnCollideWithAlly);
    }

    private void OnDestroy()
    {
        if (m_responder == null)    // Safety check that we actually found the object we started listening to
            return;

        m_responder.StopListening(GameEventTrigger.OnCollideWithAlly, OnCollideWithAlly);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The order is: validity checks, then the stacking check, then the OnBuffAlly event, then
    /// apply or renew. The event fires before the buff changes, and it fires for renewals too.
    /// </summary>
    private void OnCollideWithAlly(GameObject source, GameEventArgs args)
    {
        GameObject target = null;
        args.GetValue<GameObject>("target", ref target);
        // Collisions without a "target" value, or with a target that has no Character, are
        // ignored.
        if (target == null)
            return;

        Character targetCharacter = target.GetComponent<Character>();
        if (targetCharacter == null)
            return;

        //If this ability is unavailable on exhaused pucks, and the target ally is exhausted, do nothing
        if (m_validityWindow == ValidityWindow.OnlyWhenAllyUnexhausted && targetCharacter.isExhausted)
            return;

        // If this ability is only available on the ally's turn, and its not the ally's turn, do nothing
        if (m_validityWindow == ValidityWindow.OnlyDuringTurn && Game.Get().currentPlayer != m_abilityCharacter.owner)
            return;

        // If we've found a bonus damage buff
        BonusDamageBuff existingInstance = target.GetComponentInChildren<BonusDamageBuff>();
        // Any BonusDamageBuff anywhere under the target counts as an existing instance, not only
        // one from this ability.
        if (existingInstance != null)
        {
            // We have found an existing instance of this effect, and we don't want to stack or top up, so cancel
            if(!m_topUpable && !m_stackable)
            {
                return;
            }
        }


        //Trigger Event to inform that we are buffing, others can use this info
        GameEventArgs buffEventArgs = new GameEventArgs();
        buffEventArgs.Add("target", target.gameObject);
        m_responder.TriggerEvent(GameEventTrigger.OnBuffAlly, m_abilityCharacter.gameObject, buffEventArgs);

        // If we found an existing instance, and its topUpable (but not stackable), top it up
        if (existingInstance != null && !m_stackable)
        {
            // This branch is only reached when the flag is topUpable and not stackable. If both
            // are set, stackable wins and a second instance is applied.
            existingInstance.RenewLife();
        }
        else    // Its stackable, or there was no existing instance
        {
            // Apply the buff
            Character t = target.GetComponent<Character>();
            if (t == null)
            {
                return;
            }
            m_bonusDamageEffect.ApplyToTarget(t.gameObject, m_abilityCharacter.gameObject);
        }

        // Every early return above skips the sound.
        AudioManager.PlaySound(m_applyEnflameAudio, 0.5f);
    }
}
