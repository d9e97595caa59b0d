/*
 * Keeps a health bar fill in step with a hero's HealthComponent every frame. The hero setter
 * caches that component, and Start reapplies a hero set in the inspector so it gets cached too.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHealthComponent : MonoBehaviour {

    public Hero m_hero;
    public Hero hero
    {
        get { return m_hero; }
        set
        {
            m_hero = value;
            Utility.GetRequiredComponent(m_hero.gameObject, ref m_healthComponent);
        }
    }
    
    void Start()
    {
        if (m_hero != null)
        {
            hero = m_hero;
        }

        Utility.GetRequiredChild(this.gameObject, "HealthFill", ref m_healthFill);
    }

    void Update()
    {
        if (m_hero == null)
            return;

        Image image = m_healthFill.GetComponent<Image>();
        if (image != null)
        {
            image.fillAmount = m_healthComponent.GetHealthPercentage();
        }
    }

    /// <summary>
    /// Update overwrites this on the next frame while a hero is assigned.
    /// </summary>
    public void SetToZeroHealth()
    {
        Image image = m_healthFill.GetComponent<Image>();
        image.fillAmount = 0.0f;
    }

    private HealthComponent m_healthComponent;
    private GameObject m_healthFill;
}
