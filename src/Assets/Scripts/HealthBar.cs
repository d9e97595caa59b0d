using UnityEngine;
using UnityEngine.Events;


//A simple GUI component to make a rudimentary health bar, the UI is handled by a shader in the mesh
public class HealthBar : MonoBehaviour
{
    
    /// <summary>
    /// If left unassigned, Start looks for a HealthComponent on the direct parent only, and only
    /// once.
    /// </summary>
    public HealthComponent m_healthComponent;
    
    private Renderer m_renderer;
    private MaterialPropertyBlock m_materialProperty;

    void Start()
    {
        if (m_healthComponent == null)
        {
            m_healthComponent = transform.parent.GetComponent<HealthComponent>();    //Try once to get healthBar from ones parent
            if (m_healthComponent == null)
            {
                Debug.LogError($"Couldn't auto assign HealthComponent for " + transform.parent.name + $"'s HealthBar, please attach one or manually assign");
                // Disabling stops Update, which would otherwise use the missing component every
                // frame.
                enabled = false;
                return;
            }
        }

        m_renderer = GetComponent<Renderer>();
        // A property block lets each bar set its own progress without creating a material instance
        // per renderer.
        m_materialProperty = new MaterialPropertyBlock();
        
        //Attach event handlers for change in health and death. These both fire from away
        m_healthComponent.AddOnHealthModifiedAction(HealthModified);
        m_healthComponent.AddOnKilledAction(OnKilled);
        
    }

    /// <summary>
    /// Start may have left the component unset, so only unsubscribe when one is assigned.
    /// </summary>
    void OnDestroy()
    {
        //Clean up event handlers
        if (m_healthComponent != null)
        {
            m_healthComponent.RemoveOnHealthModifiedAction(HealthModified);
            m_healthComponent.RemoveOnKilledAction(OnKilled);
        }
    }
    
    //Animate bar - quckest way to check for animation is to update, there is undoubtedly a better one.
    void Update()
    {
        // The fill is polled every frame, which is why HealthModified has nothing to do.
        float percent = m_healthComponent.GetHealthPercentage();
        
        // Read the current block first so other properties already set on this renderer are kept.
        m_renderer.GetPropertyBlock(m_materialProperty);
        m_materialProperty.SetFloat("m_progress",percent);
        m_renderer.SetPropertyBlock(m_materialProperty);
        
        
    }

    void HealthModified(int amount)
    {
        //Not needed as it just works when grabbing the percent
    }

    /// <summary>
    /// Deactivating the object also stops Update, so the bar stops polling after death.
    /// </summary>
    void OnKilled()
    {
        //Hide bar when monster dies - might want to remove the bar a different way but for now a quick and dirty hide will do
        gameObject.SetActive(false);
    }
}
