using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Shows a fire swirl, hands the projectile and warhead prefabs to the parent's FlickProjectile,
/// and registers the launch with the FlickController.
/// </summary>
public class FireballAbility : MonoBehaviour
{
    public Projectile m_projectilePrefab;                   //This sets the fireball's speed, pace, animation etc from the prefab
    public Warhead m_warheadPrefab;
    public GameObject m_fireSwirlPrefab;                    //This sets the aiming swirl of fire that appears when we are about to fire the aiming arrows
    public GameObject m_aimReticulePrefab;                  //This is for setting the aiming reticle

    private AbilityComponent m_ability;                     //Reference to the ability itself
    private FlickProjectile m_flickProjectile;              //This is the source of the projectile's speed, direction etc. it is how the player points and inputs the projectile
    private FlickController m_flickController;              //This is how the player inputs the direction and strength

    private GameObject m_fireSwirl;                         //This is a reference on spawn to the aiming swirl

    // Start is called before the first frame update
    void Start()
    {
        //Grabbing the components
        Utility.GetRequiredComponent(gameObject, ref m_ability);
        // Both flick components are looked up on the parent, so this object must be a child of the
        // flicking unit.
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_flickProjectile);
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_flickController);

        //This checks we have attached a projectile prefab in the inspector, and complains if not
        if (m_projectilePrefab == null)
        {
            // This only logs, and Start carries on. SpawnFireball still passes whatever is
            // assigned on to FlickProjectile.
            Debug.LogError("FireballAbility needs an assigned projectile prefab");
        }

        //This checks we have attached a warhead prefab in the inspector, and complains if not
        if (m_warheadPrefab == null)
        {
            Debug.LogError("FireballAbility needs an assigned warhead prefab");
        }
    }

    //This will be called from teh animation on the animation of the ability button
    public void SpawnFireball()
    {
        //We need to spawn the swirl of fire and tell it to wait until we release the buttom to shrink
        m_fireSwirl = Instantiate(m_fireSwirlPrefab, m_ability.transform.parent, false);

        //This is setting our variables for how the projectile fires
        m_flickProjectile.SetProjectilePrefab (m_projectilePrefab);
        m_flickProjectile.SetWarheadPrefab(m_warheadPrefab);
        // OnFlicked shrinks the swirl spawned just above.
        m_flickProjectile.SetOnFlicked (OnFlicked);

        //This is how we are telling the player how to input the projectile's direction and strength
        m_flickController.AddFlickAction(m_flickProjectile.LaunchAttack, m_aimReticulePrefab);  //This tells the flick controller what function to call when it has recieved confirmation for a flick. The reticlePrefab defines what the reticle will look like when it is moved
    }

    //This gets called when we have flicked adn  shrinks the fire away.
    public void OnFlicked()
    {
        // m_fireSwirl is only set by SpawnFireball, so SpawnFireball must run first. The swirl
        // prefab needs an Animator with a SwirlShrink state.
        Animator fireAnimator = m_fireSwirl.GetComponent<Animator>();
        fireAnimator.Play("SwirlShrink");
    }
}
