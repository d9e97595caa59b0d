/// <summary>
/// MaxAbilityChargeScale: scale the max charge of the ability
/// </summary>
using UnityEngine;

/// <summary>
/// Lives on an ability object, but scales the charge component on its parent.
/// </summary>
public class MaxAbilityChargeScale : MonoBehaviour {

	public float m_maxChargeMultiplier;

	private AbilityChargeComponent m_abilityCharge;

	// Use this for initialization
	void Start ()
	{
		Utility.GetRequiredComponent(transform.parent.gameObject, ref m_abilityCharge);
	}
	
	/// <summary>
	/// Relies on Start having already fetched the parent's charge component.
	/// </summary>
	public void ScaleMaxAbilityCharge()
	{
		m_abilityCharge.ScaleMaxCharge(m_maxChargeMultiplier);
	}
}
