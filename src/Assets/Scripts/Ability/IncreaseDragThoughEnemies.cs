/*
 * Raises the drag on the parent character's Rigidbody2D while its trigger overlaps non-allied
 * characters, and puts it back once none remain. Start records the body's drag once, and every
 * restore returns to that value. The list of enemies inside is filled on trigger entry and drained
 * on exit. The OnPucksStopped broadcast also restores the drag and empties the list, even if
 * enemies still overlap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class IncreaseDragThoughEnemies : MonoBehaviour
{
    public float m_dragAmount;
    private float m_originalDrag;

    private AbilityComponent m_ability;
    private Rigidbody2D m_targetBody;
    private Character m_abilityCharacter;

    private List<GameObject> m_insideEnemyList = new List<GameObject>();
    
    // Start is called before the first frame update
    void Start()
    {
        // Grab the required components I'll need later
        m_ability = GetComponent<AbilityComponent>();
        if(m_ability == null)
        {
            Debug.LogError("IncreaseDragThoughEnemies can only be attached to an object with an AbilityComponent");
        }

        m_abilityCharacter = transform.parent.GetComponent<Character>();
        if (m_abilityCharacter == null)
        {
            Debug.LogError("Can't start IncreaseDragThoughEnemies without a parent that has a Character");
        }

        m_targetBody = transform.parent.GetComponent<Rigidbody2D>();
        if(m_targetBody == null)
        {
            Debug.LogError("Can't start IncreaseDragThoughEnemies without a parent that has a Rigidbody2D");
        }

        GameEventBroadcaster.StartListening(GameEventTrigger.OnPucksStopped, RestoreDefaultDrag);
        m_originalDrag = m_targetBody.drag;
    }

    private void OnDestroy()
    {
        GameEventBroadcaster.StopListening(GameEventTrigger.OnPucksStopped, RestoreDefaultDrag);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The default arguments let this serve as the OnPucksStopped listener and also be called
    /// directly when the last enemy leaves.
    /// </summary>
    private void RestoreDefaultDrag(GameObject sender = null, GameEventArgs eventArgs = null)
    {
        m_targetBody.drag = m_originalDrag;
        m_insideEnemyList.Clear();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Collider2D otherCollider = collision.GetComponent<Collider2D>();

        Character otherCharacter = otherCollider.GetComponent<Character>();
        if (otherCharacter == null)
        {
            return;
        }

        // Allies never raise drag, so only non-allied characters count.
        if(m_abilityCharacter.IsAllied(otherCharacter))
        {
            return;
        }

        // A character already in the list is not added twice, so one exit is enough to drop it.
        if (m_insideEnemyList.Contains(otherCharacter.gameObject))
        {
            return;
        }

        m_insideEnemyList.Add(otherCharacter.gameObject);
        m_targetBody.drag = m_dragAmount;
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        Collider2D otherCollider = collision.GetComponent<Collider2D>();

        m_insideEnemyList.Remove(otherCollider.gameObject);
        // This removes destroyed enemies by moving the last entry into the empty slot and not
        // advancing i, so the moved entry is checked too. For example, [A, null, B] becomes [A, B]
        // with i still 1.
        for (int i = 0; i < m_insideEnemyList.Count; )
        {
            if(m_insideEnemyList[i] == null)
            {
                int lastIndex = m_insideEnemyList.Count - 1;
                m_insideEnemyList[i] = m_insideEnemyList[lastIndex];
                m_insideEnemyList.RemoveAt(lastIndex);
            }
            else
            {
                ++i;
            }
        }

        // Drag stays raised until no tracked enemy is left.
        if(m_insideEnemyList.Count == 0)
        {
            RestoreDefaultDrag();
        }
    }
}
