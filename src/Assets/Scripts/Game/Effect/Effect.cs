using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for effects living as a child of their target; the parent object is the target.
/// </summary>
public abstract class Effect : MonoBehaviour
{
    public enum SourceType
    {
        None = 0,
        Ally,
        Enemy,
        Level,
        Item,
        Self,
        Consumable,
        AOE,
    }

    public enum VFXTargetType
    {
        None,       // cause animation to play on target
        Head,       // cause effect to play on target's head if target has one                
        Weapon,     // parent this vfx to the target's weapon
    }

    public SourceType m_sourceType;
    public VFXTargetType m_vfxTargetType;
    public GameObject m_onApplyVFXPrefab;

    public bool m_scaleVFXToTarget = false;

    protected GameObject m_target;
    protected GameObject m_source;    
    protected List<GameObject> m_vfxTargets;

    /// <summary>
    /// Lets ApplyEffect and RemoveEffect each run once per activation, since both Start and
    /// ApplyToTarget apply.
    /// </summary>
    private bool m_active;

    /// <summary>
    /// The prefab this instance came from; non-stackable effects compare it among siblings.
    /// </summary>
    private GameObject m_prefabSource;

    protected virtual void Awake()
    {
        if(transform.parent != null)
        {
            m_target = transform.parent.gameObject;
            m_vfxTargets = GetTargetVFXNodes();
        }
    }

    protected virtual void Start()
    {
        // If the VFX are being instantiatied as a child, then the awake START will get called before the instantiation event
        // This means that these need to be set in Start instead of Awake if the vfx source is being instantiated
        if(m_target == null && transform.parent != null)
        {
            m_target = transform.parent.gameObject;
            m_vfxTargets = GetTargetVFXNodes();
        }

        if (m_target.GetComponent<Effect>() != null)
        {
            // if we are applying an effect to an effect, we weirdly end up instantiating the other effect as well onto this one?
            // this means we end up with no target or source, so this is a way to sidestep around that
            return;
        }

        // Rejected targets are destroyed before anything is applied; OnDestroy's RemoveEffect then
        // does nothing since m_active is false.
        if (!IsValidTarget())
        {
            Destroy(gameObject);
            return;
        }
        
        // After ApplyToTarget this is a no-op, as the effect is already active.
        ApplyEffect();
    }

    protected virtual void OnDestroy()
    {
        // Reverses the effect however the object is destroyed.
        RemoveEffect();
    }

    private void ApplyEffect()
    {
        if (m_active)
            return;

        // Gameplay first, then visuals, then the flag, then the completion hook.
        OnApplyEffect();
        OnApplyEffectVisuals();
        m_active = true;
        OnApplyEffectComplete();
    }

    protected abstract void OnApplyEffect();

    protected virtual void RemoveEffect()
    {
        if (!m_active)
            return;

        OnRemoveEffect();
        OnRemoveEffectVisuals();
        m_active = false;
    }

    protected abstract void OnRemoveEffect();
    protected abstract void OnRemoveEffectVisuals();

    public abstract bool IsBuff();

    private bool IsValidTarget()
    {
        bool hasTarget = m_target != null;
        if (!hasTarget)
            return false;

        return CanTarget() && IsImmune() == false;
    }

    protected virtual bool CanTarget()
    {
        return true;
    }

    private bool IsImmune()
    {
        Character character = m_target.GetComponent<Character>();
        if (character == null)
            return false;

        // Searches the whole Character hierarchy, so immunities held as child objects count.
        EffectImmunity[] immunities = character.GetComponentsInChildren<EffectImmunity>();
        foreach(EffectImmunity i in immunities)
        {
            if (i.IsImmuneTo(this))
                return true;
        }
        return false;
    }

    // For visual effects that we want to grab the source when they are instantiated
    public virtual void SetSource(GameObject source)
    {
        m_source = source;
    }

    public Effect ApplyToTarget(GameObject target, GameObject source = null)
    {
        if (target == null)
        {
            Debug.LogError("Attempting to apply Effect to null gameobject");
            return null;
        }

        // Instantiate runs Awake at once, so each copy takes the target as its parent before the
        // loop; the prefab's own position is used as an offset.
        GameObject tempEffect = Instantiate(gameObject, target.transform.position + this.transform.position, this.transform.localRotation, target.transform);
        Effect[] tempEffects = tempEffect.GetComponents<Effect>();

        // Effect's target is currently calculated in Start, we need to override this to set it on others
        if(source != null)
        {
            // Source is set before applying so OnApplyEffect can read it.
            foreach(Effect e in tempEffects)
            {
                e.SetSource(source);
            }            
        }

        foreach (Effect e in tempEffects)
        {
            // Set before IsValidTarget, since the stacking check compares prefab sources.
            e.SetPrefabSource(gameObject);
            // A rejected component is destroyed on its own; the object and its other effects stay.
            if (e.IsValidTarget())
            {
                e.ApplyEffect();
            }
            else
            {
                // Visual Effects will be less strict with checking if it is a valid target
                Destroy(e);
            }
        }
        // The prefab must carry at least one Effect, or this index throws.
        return tempEffects[0];
    }

    // These two are used for unity events and animation events. The args one is used if you have the target/source in the args
    public void ForceApplyToTarget(GameObject target, GameObject source)
    {
        ApplyToTarget(target, source);
    }

    // If you get the source of something in its args and you want to apply this effect to that source
    public void ForceApplyToSource(GameObject target, GameObject source)
    {
        // Roles swap: the effect lands on the source, and the target becomes its source.
        ApplyToTarget(source, target);
    }

    public void ForceApplyToTarget(GameObject target, GameEventArgs args)
    {
        // The args are ignored and no source is set.
        ApplyToTarget(target);
    }

    public void ForceApplyToArgsSource(GameObject target, GameEventArgs args)
    {
        if (args == null)
        {
            Debug.LogError("Attempted to call ForceApplyToArgsSource with null args!");
            return;
        }

        GameObject source = null;
        args.GetValue("source", ref source);

        // Args source becomes the target and the event target becomes the source; a missing key
        // gives null, which ApplyToTarget rejects with an error.
        ApplyToTarget(source, target);
    }

    public void ForceApplyToArgsTarget(GameObject target, GameEventArgs args)
    {
        if (args == null)
        {
            Debug.LogError("Attempted to call ForceApplyToArgsTarget with null args!");
            return;
        }

        GameObject newTarget = null;
        args.GetValue("target", ref newTarget);

        // The args target receives the effect, with the event target as its source.
        ApplyToTarget(newTarget, target);
    }

    public void SetPrefabSource(GameObject prefabSource)
    {
        m_prefabSource = prefabSource;
    }

    public GameObject GetPrefabSource()
    {
        return m_prefabSource;
    }

    protected virtual void OnApplyEffectVisuals()
    {
        // Instantiate vfx that when this is applied
        if (m_onApplyVFXPrefab == null)
            return;
        // One VFX per node from GetTargetVFXNodes.
        foreach(GameObject vfxTarget in m_vfxTargets)
        {
            GameObject tempVFX = Instantiate(m_onApplyVFXPrefab, vfxTarget.transform.position + m_onApplyVFXPrefab.transform.position, vfxTarget.transform.rotation * m_onApplyVFXPrefab.transform.rotation, vfxTarget.transform);
            if(m_scaleVFXToTarget)
            {
                // Copies the node's local scale onto the VFX.
                tempVFX.transform.localScale = tempVFX.transform.parent.localScale;
            }
        }
    }

    protected virtual void OnApplyEffectComplete()
    {
    }

    // Currently only able to find head and weapon, custom list can be added
    private List<GameObject> GetTargetVFXNodes()
    {
        List<GameObject> targets = new List<GameObject>();
        // Falls back to the target itself when no node type is set or there is no Character.
        if (m_vfxTargetType == Effect.VFXTargetType.None || m_target == null)
        {
            targets.Add(m_target);
            return targets;
        }

        Character character = m_target.GetComponent<Character>();

        if (character == null)
        {
            targets.Add(m_target);
            return targets;
        }
        
        switch(m_vfxTargetType)
        {
            case Effect.VFXTargetType.Head:
                HeadNode headNode = character.GetHeadNode();
                targets.Add(headNode.gameObject);
                break;
            case Effect.VFXTargetType.Weapon:
                // Adds one entry per weapon node; with none, the list is empty and no VFX spawns.
                WeaponNode[] weaponNodes = character.GetAllWeaponNodes();
                foreach(WeaponNode n in weaponNodes)
                {
                    targets.Add(n.gameObject);
                }
                break;
            default:
                targets.Add(m_target);
                break;
        }
        return targets;
    }
}
