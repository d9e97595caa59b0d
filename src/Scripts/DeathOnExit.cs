/*
 * Kills a living object with a HealthComponent when it leaves this trigger. Objects with a
 * Character component that is not in play are skipped.
 */
using UnityEngine;

public class DeathOnExit : MonoBehaviour
{
    private void OnTriggerExit2D(Collider2D collidedObject)
    {
        HealthComponent health = collidedObject.GetComponent<HealthComponent>();

        if (health == null)
        {
            return;
        }

        if (health.IsDead())
        {
            return;
        }

        Character character = collidedObject.GetComponent<Character>();
        if (character != null && !character.IsInPlay())
        {
            return;
        }

        health.Kill();
    }
};
