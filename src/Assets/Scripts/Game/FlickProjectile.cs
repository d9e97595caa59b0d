/*
 * Fires a ranged attack when flicked: a Direct projectile aims at position + direction * power, a
 * Ballistic one at the given target, and MultiTarget offsets are passed when set. It then removes
 * itself from the FlickController, calls the optional callback and disables the component.
 */
using UnityEngine;

public class FlickProjectile : RangedAttack
{
    private FlickController m_flickController;
	private UnityEngine.Events.UnityAction m_onFlicked;
	private MultiTarget m_multiTarget;

	protected override void Start()
	{
		base.Start();
		Utility.GetRequiredComponent<FlickController>(gameObject, ref m_flickController, string.Empty);
	}

	public void LaunchAttack(UnityEngine.Vector3 direction, float power, UnityEngine.Vector3 target)
	{
		// Other trajectory values shoot nothing but still unregister and disable.
		Projectile.Trajectory trajectory = m_projectilePrefab.GetComponent<Projectile>().m_trajectory;
		switch (trajectory)
		{
			case Projectile.Trajectory.Direct:
				if (m_multiTarget != null)
				{
					Shoot(transform.position + direction * power, m_multiTarget.GetTargets());
				}else{
					Shoot(transform.position + direction * power);
				}
				break;
			case Projectile.Trajectory.Ballistic:
				if (m_multiTarget != null)
				{
					Shoot(target, m_multiTarget.GetTargets());
				}else{
					Shoot(target);
				}
				break;
		}
        m_flickController.RemoveFlickAction(LaunchAttack);
		if (m_onFlicked != null)
		{
			m_onFlicked();
		}
		enabled = false;
	}

    public void SetOnFlicked(UnityEngine.Events.UnityAction onFlicked)
	{
		m_onFlicked = onFlicked;
	}

	public void SetMultiTarget(MultiTarget multiTarget)
	{
		m_multiTarget = multiTarget;
	}
}
