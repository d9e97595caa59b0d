/*
 * Adds visuals that last as long as the effect, plus a stacking rule. On apply, a copy of the
 * lifetime VFX is placed at each VFX node of the target and kept in m_lifetimeVFX. On removal,
 * each copy is destroyed and, if one is set, a removal VFX spawns under the same parent. When
 * m_stackable is false, CanTarget refuses a target that already carries another ongoing effect
 * made from the same prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class OngoingEffect : Effect
{
    public GameObject m_lifetimeVFXPrefab;
    public GameObject m_onRemoveVFXPrefab;
    
    public bool m_stackable = true;

    protected List<GameObject> m_lifetimeVFX = new List<GameObject>();    

    protected override void OnApplyEffectVisuals()
    {
        base.OnApplyEffectVisuals();
        if (m_target == null)
            return;
        if(m_lifetimeVFXPrefab != null)
        {
            foreach(GameObject vfxTarget in m_vfxTargets)
            {
                Vector3 pos = vfxTarget.transform.position + m_lifetimeVFXPrefab.transform.position;
                Quaternion rot = vfxTarget.transform.rotation * m_lifetimeVFXPrefab.transform.rotation;
                GameObject tempVFX = GameObject.Instantiate(m_lifetimeVFXPrefab, pos, rot, vfxTarget.transform);
                if(m_scaleVFXToTarget)
                {
                    tempVFX.transform.localScale = tempVFX.transform.parent.localScale;
                }
                // Kept so that removal and DurationEffect.UpdateVisual can reach each spawned
                // copy.
                m_lifetimeVFX.Add(tempVFX);
            }
        }
    }

    protected override void OnRemoveEffectVisuals()
    {
        foreach(GameObject vfx in m_lifetimeVFX)
        {
            Destroy(vfx);
            if(m_onRemoveVFXPrefab != null)
            {
                // Destroy is deferred to the end of the frame, so the parent can still be read
                // after the call.
                Transform vfxParent = vfx.transform.parent;
                Vector3 pos = vfxParent.position + m_onRemoveVFXPrefab.transform.position;
                Quaternion rot = vfxParent.rotation * m_onRemoveVFXPrefab.transform.rotation;
                GameObject onRemove = GameObject.Instantiate(m_onRemoveVFXPrefab, pos, rot, vfxParent);
                if (m_scaleVFXToTarget)
                {
                    onRemove.transform.localScale = onRemove.transform.parent.localScale;
                }
            }
        }
        // Cleared so that a later removal or visual update does not walk destroyed objects.
        m_lifetimeVFX.Clear();
    }

    protected override bool CanTarget()
    {
        if (!m_stackable)
        {            
            // We check if there are any ongoing effects coming from the same source 
            GameObject origin = GetPrefabSource();
            // The siblings under the parent are the other effects on the same target. Effects that
            // never got a prefab source all share null, so two such non-stackable siblings also
            // block each other.
            foreach (Transform child in transform.parent)
            {
                GameObject temp = child.gameObject;
                OngoingEffect effect = temp.GetComponent<OngoingEffect>();
                if (effect == null)
                    continue;
                if (temp == this.gameObject)
                    continue;

                // this is probably not the best way to compare?
                if (effect.GetPrefabSource() == origin)
                {
                    // A false result makes the target invalid, so the new effect is destroyed
                    // rather than applied.
                    return false;
                }                
            }
        }
        return base.CanTarget();
    }
}
