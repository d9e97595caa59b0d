using UnityEngine;
using UnityEngine.Events;

public class RangedAttackAbility : MonoBehaviour
{
	public Projectile m_projectilePrefab;
	public Warhead m_warheadPrefab;
	public GameObject m_aimSwirlPrefab;
	public GameObject m_aimReticulePrefab;

	private AbilityComponent m_ability;
	private FlickProjectile m_flickProjectile;
	private FlickController m_flickController;
	private MultiTarget m_multiTarget;
	private GameObject m_aimSwirl;

	//Called when the object is initialized
	private void Start()
	{
		Utility.GetRequiredComponent<AbilityComponent>(gameObject, ref m_ability);
		Utility.GetRequiredComponent<FlickProjectile>(transform.parent.gameObject, ref m_flickProjectile);
		Utility.GetRequiredComponent<FlickController>(transform.parent.gameObject, ref m_flickController);

		// Optional, so it may be null. It is passed on to the flick projectile as is.
		m_multiTarget = gameObject.GetComponent<MultiTarget>();

		// Missing prefabs are only logged and do not stop startup.
		if(m_projectilePrefab == null)
		{
			Debug.LogError("RangedAttackAbility needs an assigned projectile prefab");
		}
		if(m_warheadPrefab == null)
		{
			Debug.LogError("RangedAttackAbility needs an assigned warhead prefab");
		}
	}

	//Activates this ranged ability
	public void ActivateRangedAbility()
	{
		//Instantiate the swirl as a child of the ability's parent (for a persistent sprite), but don't attach it to anything else in the tree (for an unrotated sprite)
		m_aimSwirl = Instantiate(m_aimSwirlPrefab, m_ability.transform.parent, false);

		m_flickProjectile.SetProjectilePrefab(m_projectilePrefab);
		m_flickProjectile.SetWarheadPrefab(m_warheadPrefab);
		m_flickProjectile.SetMultiTarget(m_multiTarget);
		m_flickProjectile.SetOnFlicked(OnFlicked);
		m_flickController.AddFlickAction(m_flickProjectile.LaunchAttack, m_aimReticulePrefab);
	}

	/// <summary>
	/// Needs ActivateRangedAbility to have run first so that m_aimSwirl exists.
	/// </summary>
	public void OnFlicked()
	{
		Animator anim = m_aimSwirl.GetComponent<Animator>();
		anim.Play("SwirlShrink");

		//Notify any listeners that we were flicked to make a ranged attack (this is a hack, but is currently necessary)
		GetComponentInParent<GameEventResponder>().TriggerEvent(GameEventTrigger.OnHeroRangedAttackFlicked);
	}
}
