using UnityEngine;

/// <summary>
/// Keeps one instantiated ability, a child of this object, for the current level. The level maps to
/// m_abilities[level - 1].
/// </summary>
public class LeveledAbilityList : MonoBehaviour
{
    public AbilityComponent.AbilityType m_abilityType;
    public string m_abilityName;
    public Sprite m_abilityIcon;
    public AbilityComponent[] m_abilities;

    private AbilityComponent m_currentAbility;
    /// <summary>
    /// Levels are 1-based. The stored value is clamped whenever an ability is loaded.
    /// </summary>
    private int m_level = 1;

    public AbilityComponent loadedAbility { get { return m_currentAbility; } }
    public int level { get { return m_level; } }

    // Start is called before the first frame update
    void Start()
    {
        UpdateAbility();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void UpdateAbility()
    {
        // With an empty array, the level is left unclamped and the current ability is kept.
        if( m_abilities.Length == 0 )
        {
            return;
        }

        // Makes sure our level is within the range of the m_abilities array
        m_level = Mathf.Clamp( m_level, 1, m_abilities.Length );

        // Destroy the current ability
        if (m_currentAbility != null)
        {
            // Unity's Destroy takes effect later in the frame, so the old and new abilities exist
            // together briefly.
            Destroy( m_currentAbility.gameObject );
        }
        // Load the new ability according to the level
        AbilityComponent newPrefab = m_abilities[m_level - 1];
        if( newPrefab == null )
        {
            // A null entry leaves no live ability for this level, since the old one is already
            // being destroyed.
            return;
        }

        AbilityComponent newAbility = Instantiate( newPrefab, transform, false );
        m_currentAbility = newAbility;
        if( m_currentAbility == null )
        {
            Debug.LogError( "Tried to load a prefab that was not an ability" );
        }
    }
    
    public void ChangeLevel( int change )
    {
        SetLevel( m_level + change );
    }

    public void SetLevel( int level )
    {
        m_level = level;
        UpdateAbility();
    }

    private void OnValidate()
    {
        // Goes through the array of abilities and checks they've all got the right type value in the ability component
        for( int i=0; i<m_abilities.Length; i++ )
        {
            if( m_abilities[i] != null )
            {
                if( m_abilities[i].m_abilityType != m_abilityType )
                {
                    // Complain, then remove the ability from the list
                    Debug.LogError( "Can't add a " + m_abilities[i].m_abilityType.ToString() + "ability to a " + m_abilityType.ToString() + " ability list" );
                    // Runs in the editor. A mismatched entry is cleared to null, so the levels
                    // after it keep their indices.
                    m_abilities[i] = null;
                }
            }
        }
    }
}
