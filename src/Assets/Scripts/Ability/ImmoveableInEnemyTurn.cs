using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// On enemy turns, this makes the target's body near immovable with a huge mass and shows the Peg
/// child instead of the Puck. On the target's own turns, it restores both.
/// </summary>
public class ImmoveableInEnemyTurn : MonoBehaviour
{
    /// <summary>
    /// When permanent, the target is the ability's owner. Otherwise it is whatever created this
    /// object, through Spawnable.
    /// </summary>
    public bool m_permanent = false;                // True if this is attached to the puck's ability, false if this is on a trap object spawned by the puck

    [Header("Visual Effects")]
    public GameObject m_becomeMoveableEffectPrefab; // This tells the enemy that the puck is no longer immoveable
    public GameObject m_becomeImmoveableEffectPrefab; // This tells the enemy that the puck is immoveable

    private Character m_target;                     // Our target has to be a puck, so this is that puck
    private Rigidbody2D m_rigidbody2D;              // We want to affect the puck's physics, so this is how we do that

    private bool m_usualAutoMass;                   // The puor's usual automass
    private float m_usualMass;                      // The pucks usual mass

    // Switch from a puck to a peg
    private GameObject m_puck;
    private GameObject m_peg;
    
    // Start is called before the first frame update
    void Start()
    {
        // If this ability is permanent, (eg a puck) the ability is attached to the owner
        if(m_permanent)
        {
            // Grab a reference to the ability component on this GameObject
            AbilityComponent ability = GetComponent<AbilityComponent>();
            // If there was no ability component, complain.
            if(ability == null)
            {
                Debug.LogError("ImmoveableInEnemyTurn with permanent true must have an accompanying AbilityComponent component! (" + gameObject.name + ")");
                return;
            }

            // Set the target of this component to the owner of the ability
            m_target = ability.abilityOwner.GetComponent<Character>();
        }
        // Otherwise (A trap object spawned by the puck)
        else
        {
            // Grab a reference to the Spawnable component on this GameObject
            Spawnable s = GetComponent<Spawnable>();
            // If there was no spawnable component to tell us who spawned this, complain
            if (s == null)
            {
                Debug.LogError("ImmoveableInEnemyTurn with permanent false must have an accompanying Spawnable component! (" + gameObject.name + ")");
                return;
            }

            // Set the target to be the puck that spawned this game object
            m_target = s.GetCreator().GetComponent<Character>();
        }

        // If we did not find a target, then we couldn't start the ability, so complain
        if(m_target == null)
        {
            Debug.LogError("ImmoveableInEnemyTurn was unable to work out its target! (" + gameObject.name + ")");
            return;
        }

        //Try and Grab the rigidbody2D on the target, so that we can change its auto mass and mass (change it to be standing still)
        m_rigidbody2D = m_target.GetComponent<Rigidbody2D>();
        // If there was no rigidbody, complain that this ability should only work on puckObjects
        if (m_rigidbody2D == null)
        {
            Debug.LogError("ImmoveableInEnemyTurn must on an ability that has an owner with a Rigidbody2D!");
            return;
        }

        // Listen for the start of each turn, so that we know when to work
        GameEventBroadcaster.StartListening(GameEventTrigger.OnStartTurn, OnStartTurn);

        // Find the Peg and Puck gameobjects that should be attached to this ability
        Transform puck = transform.parent.Find("Puck");
        if (puck != null)
        {
            m_puck = puck.gameObject;
        }
        Transform peg = transform.parent.Find("Peg");
        if (peg != null)
        {
            m_peg = peg.gameObject;
        }

        // Remember the pucks usual settings
        m_usualAutoMass = m_rigidbody2D.useAutoMass;
        // Read once in Start, before any turn swap. These must be the body's normal values,
        // because both restores go back to them.
        m_usualMass = m_rigidbody2D.mass;
    }

    // This gets called at the start of every turn
    public void OnStartTurn(GameObject sender, GameEventArgs args)
    {
        // If this is the puck's turn
        if (m_target.IsAllied(Game.Get().currentPlayer))
        {
            // Return the pucks mass state to how it was
            m_rigidbody2D.mass = m_usualMass;
            // Mass is set while auto mass is still off, then auto mass is restored. When auto mass
            // was on, Unity then works the mass out again.
            m_rigidbody2D.useAutoMass = m_usualAutoMass;

            // Switch off the peg, and reack on the puck
            SwitchPegAnPuck(false);

            // If there is a visual intended for this, create it
            if(m_becomeMoveableEffectPrefab != null)
            {
                Instantiate(m_becomeMoveableEffectPrefab, transform, false);
            }
        }
        // If its the enemie's turn
        else
        {
            // Set the pucks mass to be incredibly high (this stops collisions changing their velocity and direction)
            m_rigidbody2D.useAutoMass = false;
            // Auto mass is switched off first, since Unity does not use an assigned mass while
            // auto mass is on. A mass of 100000000 means hits barely change this body's velocity.
            m_rigidbody2D.mass = 100000000.0f;

            // Switch on the peg, and switch off the puck
            SwitchPegAnPuck(true);

            // If there is a visual intended for this, create it
            if (m_becomeImmoveableEffectPrefab != null)
            {
                Instantiate(m_becomeImmoveableEffectPrefab, transform, false);
            }
        }
    }

    // Switch from the puck to the peg is more important
    private void SwitchPegAnPuck(bool isPeg)
    {
        // Both objects are needed. If either is missing, neither is toggled.
        if(m_peg == null || m_puck == null)
        {
            return;
        }

        m_peg.SetActive( isPeg ); // Turn the peg on according to whether isPeg is true or false
        m_puck.SetActive( !isPeg ); // Turn the puck on according to whether isPeg is true or false
    }


    // Destroying
    private void OnDestroy()
    {
        // Revert the pucks physics
        if (m_rigidbody2D != null)
        {
            // Reverting here keeps a component destroyed during an enemy turn from leaving the
            // huge mass behind. It is skipped when Start stopped before finding the body.
            m_rigidbody2D.mass = m_usualMass;
            m_rigidbody2D.useAutoMass = m_usualAutoMass;
        }

        // Ungrab the event listeners
        GameEventBroadcaster.StopListening(GameEventTrigger.OnStartTurn, OnStartTurn);
    }
}
