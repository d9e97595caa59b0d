using UnityEngine;

//Stub for adding enemy specific information
public class Enemy : MonoBehaviour
{
    public enum Race
    {
        None,
        Goblin,
        Oooze,
        Dragon,
        Ghost,
        Hound,
        Ogre,
        Humanoid,
        Chess
    }
    
    public Enemy.Race m_race;

    /// <summary>
    /// Adds the "Enemy" tag once, if a MultiTag exists. Character ownership checks this component,
    /// not the tag.
    /// </summary>
    void Start()
    {   
        MultiTag tag = GetComponent<MultiTag>();
        if (tag != null
            && !tag.HasTag("Enemy"))
        {
            tag.AddTag("Enemy");
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
