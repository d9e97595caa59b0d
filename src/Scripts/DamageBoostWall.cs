/*
 * Raises the damage of a FlickAttack each time its object hits this wall.
 */
using UnityEngine;

public class DamageBoostWall : MonoBehaviour
{
    public float m_percentageBoost = .25f;

    // Use this for initialization
    private void Start () 
	{
	
	}
	
	// Update is called once per frame
	private void Update () 
	{
	
	}

    private void OnCollisionEnter2D(Collision2D collision)
    {
        FlickAttack attackComponent = collision.gameObject.GetComponent<FlickAttack>();
        if (attackComponent == null)
            return;

        // The boost is floored and compounds per hit. At 0.25, damage 10 becomes 12, then 15;
        // damage 3 gains nothing.
        attackComponent.damage = attackComponent.damage + Mathf.FloorToInt(attackComponent.damage * m_percentageBoost);;
    }
}
