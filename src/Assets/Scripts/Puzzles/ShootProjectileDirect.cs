/*
 * Fires a RangedAttack after a charge-up visual. FireProjectile spawns the visual, Update waits
 * until that object has been destroyed, and then a burst of m_numberOfProjectiles shots is fired
 * in the selected pattern. The random and circle patterns pass a unit direction scaled by 100,
 * while the target pattern passes each target's world position.
 */
using UnityEngine;

public class ShootProjectileDirect : MonoBehaviour
{
    public enum ShootProjectileType
    {
        RandomDirection,
        RotateAroundACircle,
        ShootAtTargets
    }

    private RangedAttack m_rangedAttack;

    public ShootProjectileType projectileType;

    public GameObject m_chargeUpVisual;
    public bool m_attachVisualAsChild = false;

    [Header("RotateAroundACircle")]
    public float m_startAngleDegrees = 0.0f;
    /// <summary>
    /// Persists across bursts, so the circle pattern continues from where the previous burst
    /// stopped.
    /// </summary>
    private float m_activeAngle;

    private GameObject m_chargeUpVisualObject;
    private bool m_waitingOnChargeUpVisual = false;

    [Header("ShootAtTarget")]
    public GameObject[] m_target;
    private Vector3 m_targetLocation;
    public int m_numberOfProjectiles = 1;
    public float m_angleIncrease = 12.0f;

    void Awake()
    {
        m_rangedAttack = GetComponent<RangedAttack>();

        m_activeAngle = m_startAngleDegrees;
    }

    void PlayChargeUpVisual()
    {
        if (!m_attachVisualAsChild)
        {
            // Parented to this object's parent at the same local position, so it appears here but
            // does not follow this object's later moves.
            m_chargeUpVisualObject = Instantiate(m_chargeUpVisual, transform.parent);
            m_chargeUpVisualObject.transform.localPosition = transform.localPosition;
            m_waitingOnChargeUpVisual = true;
        }
        else
        {
            m_chargeUpVisualObject = Instantiate(m_chargeUpVisual, transform);
            m_chargeUpVisualObject.transform.localPosition = Vector3.zero;
            m_waitingOnChargeUpVisual = true;
        }


    }

    public void FireProjectile()
    {
        PlayChargeUpVisual();
    }

    void Update()
    {
        if (!m_waitingOnChargeUpVisual)
            return;

        // A destroyed Unity object compares equal to null, which is how the end of the charge-up
        // is detected.
        if (m_chargeUpVisualObject == null)
        {
            m_waitingOnChargeUpVisual = false;

            ShootProjectile();
        }

    }

    void ShootProjectile()
    {      
        // Each iteration fires one full pattern: with two targets and three projectiles the target
        // pattern fires six shots, three at each position.
        for (int i = 0; i < m_numberOfProjectiles; ++i)
        {
            switch (projectileType)
            {
                case (ShootProjectileType.RandomDirection):
                    FireProjectileRandomly();
                    break;
                case (ShootProjectileType.RotateAroundACircle):
                    FireInACircle();
                    break;
                case (ShootProjectileType.ShootAtTargets):
                    FireShootAtTargets();
                    break;
            }
        }
    }

    public static Vector2 RadianToVector2(float radian)
    {
        return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
    }
    public static Vector2 DegreeToVector2(float degree)
    {
        return RadianToVector2(degree * Mathf.Deg2Rad);
    }

    //Scale the vector up so the distance doesnt effect the angle
    public static Vector2 IncreaseTargetDistance(Vector2 inputVector)
    {
        return new Vector2(inputVector.x * 100, inputVector.y * 100);
    }

    void FireProjectileRandomly()
    {
        float randomAngle = Random.value *360;
        m_rangedAttack.Shoot(IncreaseTargetDistance(DegreeToVector2(randomAngle)));
    }

    void FireInACircle()
    {
        m_rangedAttack.Shoot(IncreaseTargetDistance(DegreeToVector2(m_activeAngle)));
        // With a start of 0 and an increase of 12, a three-shot burst goes at 0, 12 and 24
        // degrees, and the next burst begins at 36.
        m_activeAngle += m_angleIncrease;

    }

    void FireShootAtTargets()
    {
        foreach (var target in m_target)
        {
            if(target != null)
            {
                m_targetLocation = target.transform.position;
                m_rangedAttack.Shoot(m_targetLocation);
            }

        }
     
    }


}
