/*
 * Applies hero balance values to this hero when it wakes.
 */
using UnityEngine;

public class HeroBalanceTarget : MonoBehaviour
{
	public string m_name = string.Empty;

    private void Awake()
    {
    	HeroBalanceController.Get().ApplyTo(this);
    }
}
