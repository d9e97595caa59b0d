/*
 * Each frame, checks whether the assigned trigger object is gone. Once it compares equal to null,
 * the wall plays its removal animation and this component destroys itself, so the animation starts
 * only once.
 */
using UnityEngine;

public class ConditionalRemoveWall : MonoBehaviour
{
    public enum TriggerType
    {
        OnEnemyDeath
    }

    public TriggerType m_triggerType;
    public GameObject m_objectTrigger;
    public string m_animationName = "RemoveWall";

    private void Start()
    {

    }

    private void Update()
    {
        if (m_triggerType == TriggerType.OnEnemyDeath)
        {
            if (m_objectTrigger == null)
            {
                RemoveWall();
            }
        }
    }

    private void RemoveWall()
    {
        Animator anim = gameObject.GetComponent<Animator>();
        anim.Play(m_animationName);
        Destroy(this);
    }
};
