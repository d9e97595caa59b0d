/*
 * Fires the base trigger when a collider carrying a MultiTag with one of the configured tags
 * enters this object's trigger volume or collides with it. On exit it untriggers when
 * m_registerUntriggers is set. Trigger and collision callbacks share the same
 * intersecting-collider list, which ResetTrigger clears. In the editor, OnValidate writes a short
 * tag label onto the EditorVisual text.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class CollisionTrigger : BaseTrigger
{
    private Collider2D m_collider;
    private List<Collider2D> m_intersectingColliders = new List<Collider2D>();

    [Header("Collision Trigger")]
    public List<string> m_collideWithTags;

    protected override void Start()
    {
        Utility.GetRequiredComponent(gameObject, ref m_collider, string.Empty);
        base.Start();
    }

    protected override void ResetTrigger()
    {
        m_intersectingColliders.Clear();
    }

    private bool ColliderHasTag(Collider2D collider)
    {
        // Colliders without a MultiTag never match, so untagged objects are ignored entirely.
        MultiTag multiTag = collider.GetComponent<MultiTag>();
        if (multiTag == null)
        {
            return false;
        }

        return multiTag.HasTag(m_collideWithTags);
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (!ColliderHasTag(collider)) { return; }
        // A collider already in the list is ignored, so a single entry yields at most one Trigger
        // until it is removed or the list is cleared.
        if (m_intersectingColliders.Contains(collider)) { return; }

        Debug.Log("Trigger Collision: " + collider.gameObject.name);
        m_intersectingColliders.Add(collider);
        Trigger();
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (!ColliderHasTag(collider)) { return; }
        if (m_intersectingColliders.Contains(collider))
        {
            Debug.Log("Untrigger Collision: " + collider.gameObject.name);
            m_intersectingColliders.Remove(collider);
        }
        else {
            Debug.Log("Untrigger (without trigger) Collision: " + collider.gameObject.name);
        }

        // Untrigger runs for any tagged exit, even one that was never recorded, and it counts
        // toward the repetition limit just as Trigger does.
        if (m_registerUntriggers) {
            Untrigger();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        Collider2D collider = collision.collider;
        if (!ColliderHasTag(collider)) { return; }
        if (m_intersectingColliders.Contains(collider)) { return; }

        Debug.Log("Enter Collision: " + collider.gameObject.name);
        m_intersectingColliders.Add(collider);
        Trigger();
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        Collider2D collider = collision.collider;
        if (!ColliderHasTag(collider)) { return; }
        if (m_intersectingColliders.Contains(collider))
        {
            Debug.Log("Exit Collision: " + collider.gameObject.name);
            m_intersectingColliders.Remove(collider);
        }
        else {
            Debug.Log("Exit (without enter) Collision: " + collider.gameObject.name);
        }

        if (m_registerUntriggers)
        {
            Untrigger();
        }
    }

    /// <summary>
    /// The lookup finds nothing once Awake has destroyed EditorVisual, so the label only updates
    /// while editing.
    /// </summary>
    protected virtual void OnValidate()
    {

        Transform labelTrans = transform.FindChild("EditorVisual/Texture/Label");
        if (labelTrans != null)
        {
            TextMesh textMesh = labelTrans.GetComponent<TextMesh>();
            if (textMesh != null)
            {
                // With no tags the label shows "None" and with several it shows "Multi". A single
                // tag is cut to five characters, so "Player" becomes "Playe".
                if (m_collideWithTags.Count == 0)
                {
                    textMesh.text = "None";
                }
                else if (m_collideWithTags.Count > 1)
                {
                    textMesh.text = "Multi";
                }
                else
                {
                    if (m_collideWithTags[0].Length <= 5)
                    {
                        textMesh.text = m_collideWithTags[0];
                    }
                    else {
                        textMesh.text = m_collideWithTags[0].Substring(0, 5);
                    }
                }
            }
        }
    }
}
