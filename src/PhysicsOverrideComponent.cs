/*
 * Gives the object its own copy of its collider's physics material, then sets mass, drag and
 * bounciness. With m_differentOffTurn, it uses one set of values on the owner's turn and another
 * off turn, and reapplies them at each OnStartTurn broadcast.
 */
using UnityEngine;

public class PhysicsOverrideComponent : MonoBehaviour
{
    private Collider2D m_collider;
    private Rigidbody2D m_rigidbody;
    private Character m_character;
    private PhysicsMaterial2D m_material;

    [Header("Physics Overrides")]
    public float m_mass = 1.0f;
    public float m_bounce = 1.0f;
    public float m_drag = 1.0f;

    [Header("Off Turn Physics Overrides")]
    public bool m_differentOffTurn = true;
    public float m_offTurnMass = 1.0f;
    public float m_offTurnBounce = 1.0f;
    public float m_offTurnDrag = 1.0f;

    private void Start ()
    {
        Utility.GetRequiredComponent(gameObject, ref m_collider);
        Utility.GetRequiredComponent(gameObject, ref m_rigidbody);

        // The Character is needed only to check the owner's turn, so it is looked up only when the
        // off-turn values are used.
        if (m_differentOffTurn)
            Utility.GetRequiredComponent(gameObject, ref m_character);

        // create a new instance of the physics material
        m_material = Instantiate(m_collider.sharedMaterial);
        m_collider.sharedMaterial = m_material;

        GameEventBroadcaster.StartListening(GameEventTrigger.OnStartTurn, OnStartTurn);

        // Applies values immediately, without waiting for the first turn broadcast.
        OnStartTurn();
    }

    private void OnStartTurn(GameObject source = null, GameEventArgs args = null)
    {
        if (!m_differentOffTurn)
        {
            SetPhysicsValues();
        }
        else
        {
            Player player = m_character.owner;
            if (player.IsPlayersTurn())
            { 
                SetPhysicsValues();
            }
            else
            {
                SetOffTurnPhysicsValues();
            }
        }
    }

    private void SetPhysicsValues()
    {
        // Auto mass is turned off so the assigned mass holds.
        m_rigidbody.useAutoMass = false;
        m_rigidbody.mass = m_mass;
        m_rigidbody.drag = m_drag;

        m_material.bounciness = m_bounce;
    }

    private void SetOffTurnPhysicsValues()
    {
        m_rigidbody.useAutoMass = false;
        m_rigidbody.mass = m_offTurnMass;
        m_rigidbody.drag = m_offTurnDrag;

        m_material.bounciness = m_offTurnBounce;
    }

    private void OnDestroy()
    {
        GameEventBroadcaster.StopListening(GameEventTrigger.OnStartTurn, OnStartTurn);
    }
}
