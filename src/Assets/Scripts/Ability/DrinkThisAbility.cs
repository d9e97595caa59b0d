using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Sets up an aimed projectile shot through the parent's flick components. SpawnArrows prepares the
/// shot, and OnFlicked shrinks the aim swirl once the flick is done.
/// </summary>
public class DrinkThisAbility : MonoBehaviour
{
    public Projectile m_projectilePrefab;                   //This sets the fireball's speed, pace, animation etc from the prefab
    public GameObject m_aimSwirlPrefab;                     //This sets the aiming swirl of fire that appears when we are about to fire the aiming arrows
    public GameObject m_aimReticulePrefab;                  //This is for setting the aiming reticle

    private AbilityComponent m_ability;                     //Reference to the ability itself
    private FlickProjectile m_flickProjectile;              //This is the source of the projectile's speed, direction etc. it is how the player points and inputs the projectile
    private FlickController m_flickController;              //This is how the player inputs the direction and strength
    private MultiTarget m_multiTarget;

    private GameObject m_aimSwirl;                          //This is a reference on spawn to the aiming swirl

    // Start is called before the first frame update
    void Start()
    {
        //Grabbing the components
        Utility.GetRequiredComponent(gameObject, ref m_ability);
        // The flick components are looked up on the parent, not on this object, so this ability
        // must sit as a child of the object that carries them.
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_flickProjectile);
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_flickController);
        Utility.GetRequiredComponent(gameObject, ref m_multiTarget);

        //This checks we have attached a projectile prefab in the inspector, and complains if not
        if (m_projectilePrefab == null)
        {
            Debug.LogError("FireballAbility needs an assigned projectile prefab");
        }
    }

    //This will be called from teh animation on the animation of the ability button
    public void SpawnArrows()
    {
        //We need to spawn the swirl of fire and tell it to wait until we release the buttom to shrink
        m_aimSwirl = Instantiate(m_aimSwirlPrefab, m_ability.transform.parent, false);

        //This is setting our variables for how the projectile fires
        m_flickProjectile.SetProjectilePrefab(m_projectilePrefab);
        m_flickProjectile.SetMultiTarget(m_multiTarget);
        // The prefab, the targets and the callback are all given to FlickProjectile before its
        // LaunchAttack is handed to the flick controller.
        m_flickProjectile.SetOnFlicked(OnFlicked);

        //This is how we are telling the player how to input the projectile's direction and strength
        m_flickController.AddFlickAction(m_flickProjectile.LaunchAttack, m_aimReticulePrefab);  //This tells the flick controller what function to call when it has recieved confirmation for a flick. The reticlePrefab defines what the reticle will look like when it is moved
    }

    //This gets called when we have flicked adn  shrinks the fire away.
    public void OnFlicked()
    {
        // m_aimSwirl is only assigned in SpawnArrows, so this relies on SpawnArrows having run
        // before the flick.
        Animator swirlAnimator = m_aimSwirl.GetComponent<Animator>();
        swirlAnimator.Play("SwirlShrink");
    }
}
