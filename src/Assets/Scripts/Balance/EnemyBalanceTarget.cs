/*
 * Applies the balance values registered under m_name as soon as this object wakes.
 */
using UnityEngine;

public class EnemyBalanceTarget : MonoBehaviour
{
    public string m_name = string.Empty;

    private void Awake()
    {
        EnemyBalanceController.Get().ApplyTo(this);
    }
}
