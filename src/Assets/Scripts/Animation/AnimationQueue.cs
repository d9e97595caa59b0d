/*
 * Plays a timed list of animation prefabs against this object's parent; each entry names a prefab,
 * a start delay, an intensity and an event. Start sorts the entries by delay and, unless disabled,
 * PlayAnimation launches one coroutine per entry. Each coroutine waits, spawns the prefab as a
 * sibling of this object, fires the entry's event, rescales the spawned animation components, then
 * waits for the spawned object to disappear. A shared counter tracks the entries still running; at
 * zero, Update removes the component, and OnDestroy restores the parent's recorded transform and
 * removes this object. The object must have a parent, since Awake reads it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AnimationQueue : MonoBehaviour
{
    [System.Serializable]
    public struct AnimationQueueStruct
    {
        public GameObject animationPrefab;
        public float startTimeDelay;
        public float scaleIntensity;
        public UnityEvent unityEvent;
    };

    public List<AnimationQueueStruct> m_animationQueue;

    public bool m_returnToStartPosition = true;
    public bool m_returnToStartRotation = true;
    public bool m_returnToStartScale = true;

    public bool m_disableObjectOnAnimateEnd;
    public bool m_destroyObjectOnAnimateEnd;
    public float m_scaleAnimation = 1f;
    /// <summary>
    /// Multiplies both the start delays and each spawned component's m_animationTime. A value of 2
    /// doubles every wait and duration, and 0.5 halves them.
    /// </summary>
    public float m_scaleAnimationSpeed = 1f;
    public bool m_destroyQueueOnFinish = true;
    public bool m_playAnimationOnStart = true;
    
    /// <summary>
    /// Recorded in Awake from the parent's local transform. OnDestroy writes these back according
    /// to the m_returnTo flags.
    /// </summary>
    [HideInInspector]
    public Vector3 m_startPosition;
    [HideInInspector]
    public Quaternion m_startRotation;
    [HideInInspector]
    public Vector3 m_startScale;

    /// <summary>
    /// PlayAnimation adds one per entry, and each entry subtracts one once its spawned object is
    /// gone. Update treats zero after a start as the end of the queue.
    /// </summary>
    private int m_numberOfAnimationsRunning;
    /// <summary>
    /// Keeps Update from tearing down an idle queue, whose counter is also zero, before
    /// PlayAnimation has been called.
    /// </summary>
    private bool m_animationHasStarted;
    
    /// <summary>
    /// Insertion sort in place, ascending by startTimeDelay. Each entry is inserted in front of the
    /// first earlier entry with a strictly larger delay, and its old copy, now shifted one place,
    /// is removed. Example: delays 3, 2, 1 become 2, 3, 1 and then 1, 2, 3. Equal delays keep their
    /// order because the comparison is strict, and the same list object is returned.
    /// </summary>
    List<AnimationQueueStruct> SortAnimationQueue(List<AnimationQueueStruct> listToOrder)
    {
        for (int unsortedListIndex = 0; unsortedListIndex < listToOrder.Count; unsortedListIndex++)
        {
            for (int sortedListIndex = 0; sortedListIndex < unsortedListIndex; sortedListIndex++)
            {
                if (listToOrder[unsortedListIndex].startTimeDelay < listToOrder[sortedListIndex].startTimeDelay)
                {
                    listToOrder.Insert(sortedListIndex, listToOrder[unsortedListIndex]);
                    listToOrder.RemoveAt(unsortedListIndex + 1);
                }
            }
        }

        return listToOrder;
    }

    void Awake()
    {
        m_startPosition = transform.parent.localPosition;
        m_startRotation = transform.parent.localRotation;
        m_startScale = transform.parent.localScale;
    }

    // Use this for initialization
    void Start()
    {
        m_animationQueue = SortAnimationQueue(m_animationQueue);

        if(m_playAnimationOnStart)
            PlayAnimation();
    }

    // Update is called once per frame
    void Update()
    {
        // Destroying only this component still ends in OnDestroy, which restores the parent
        // transform and destroys this GameObject too.
        if(m_numberOfAnimationsRunning == 0 && m_animationHasStarted)
        {
            if (m_disableObjectOnAnimateEnd)
                transform.parent.gameObject.SetActive(false);

            if (m_destroyObjectOnAnimateEnd)
                Destroy(transform.parent.gameObject);

            Destroy(this);
        }
    }

    /// <summary>
    /// Each call starts every entry again and adds to the running counter. Calling it while a run
    /// is in progress therefore overlaps two runs.
    /// </summary>
    public void PlayAnimation()
    {
        int index = 0;
        m_animationHasStarted = true;
        foreach (AnimationQueueStruct animationQueueStruct in m_animationQueue)
        {
            StartCoroutine(WaitToStartAnimating(m_animationQueue, index));
            index++;
            m_numberOfAnimationsRunning++;
        }
    }

    public IEnumerator WaitToStartAnimating(List<AnimationQueueStruct> animation, int structIndex)
    {
        float waitTime = animation[structIndex].startTimeDelay;
        GameObject anim = animation[structIndex].animationPrefab;
        UnityEvent onTrigger = animation[structIndex].unityEvent;

        // Scaled-time wait: with a delay of 1.5 and a speed of 2, the entry starts after 3
        // seconds.
        yield return new WaitForSeconds(waitTime * m_scaleAnimationSpeed);

        bool runLoop = true;

        int LoopCounter = 0;
        // Staggers entries whose delays are closer than one frame. Each pass counts lower-indexed
        // entries whose delay is within the current Time.deltaTime of this one, and waits one more
        // frame while that count exceeds the frames already waited. Example: of three entries all
        // at 0.5 s, the first starts at once, the second one frame later and the third two frames
        // later. Because the queue is sorted, lower indices are the entries due no later than this
        // one.
        while (runLoop)
        {
            int clashes = 0;

            for (int structureIndex = 0; structureIndex < structIndex; structureIndex++)
            {
                if (Mathf.Abs(animation[structureIndex].startTimeDelay - waitTime) < Time.deltaTime)
                    clashes++;
            }

            if (clashes > LoopCounter)
            {
                LoopCounter++;
                yield return new WaitForEndOfFrame();
            }
            else
            {
                break;
            }
        }

        // The instance is parented to this object's parent, so it animates alongside the queue
        // rather than under it. With no prefab, anim stays null, the wait below ends at once and
        // the entry counts as finished immediately.
        if (anim != null)
            anim = Instantiate(anim, transform.parent);

        if (onTrigger != null)
            onTrigger.Invoke();

        ScaleAnimation(anim, animation[structIndex].scaleIntensity);

        // Unity's overloaded null check turns true once the instance is destroyed; that is how the
        // end of each spawned animation is detected.
        while (anim != null)
            yield return new WaitForEndOfFrame();

        m_numberOfAnimationsRunning--;
    }

    /// <summary>
    /// Runs right after Instantiate, before the new components' Start. Each recognised component
    /// gets its m_animationTime multiplied by m_scaleAnimationSpeed, and its destinations are
    /// scaled by intensity only for the relative transform types. A negative intensity or a missing
    /// instance skips everything, including the time scaling.
    /// </summary>
    private void ScaleAnimation(GameObject anim, float scaleIntensity)
    {
        if (scaleIntensity < 0 || anim == null)
            return;

        PositionAnimation positionAnim = anim.GetComponent<PositionAnimation>();

        if (positionAnim != null)
        {
            positionAnim.m_animationTime *= m_scaleAnimationSpeed;
            if (positionAnim.m_transformType != AnimationComponent.TransformType.Absolute)
            {
                if (positionAnim.m_transformType == AnimationComponent.TransformType.RelativeAdditive)
                {
                    // Additive offsets scale linearly: an offset of (0,0,-2) at intensity 1.5
                    // becomes (0,0,-3).
                    positionAnim.m_destinationPosition *= scaleIntensity;
                }
                else if (positionAnim.m_transformType == AnimationComponent.TransformType.RelativeFactor)
                {
                    // Factor destinations are scaled around (1,1,1), the no-change factor. At
                    // intensity 0.5, a destination of (2,2,2) becomes (1.5,1.5,1.5) and (0,0,0)
                    // becomes (0.5,0.5,0.5).
                    positionAnim.m_destinationPosition = (positionAnim.m_destinationPosition - new Vector3(1f, 1f, 1f)) * scaleIntensity + new Vector3(1f, 1f, 1f);
                }
            }
        }


        RotationAnimation rotationAnim = anim.GetComponent<RotationAnimation>();

        if (rotationAnim != null)
        {
            rotationAnim.m_animationTime *= m_scaleAnimationSpeed;
            if (rotationAnim.m_transformType != AnimationComponent.TransformType.Absolute)
            {
                if (rotationAnim.m_transformType == AnimationComponent.TransformType.RelativeAdditive)
                {
                    rotationAnim.m_destinationRotation *= scaleIntensity;
                }
                else if (rotationAnim.m_transformType == AnimationComponent.TransformType.RelativeFactor)
                {
                    rotationAnim.m_destinationRotation = (rotationAnim.m_destinationRotation - new Vector3(1f, 1f, 1f)) * scaleIntensity + new Vector3(1f, 1f, 1f);
                }
            }
        }

        ScaleAnimation scaleAnim = anim.GetComponent<ScaleAnimation>();

        if (scaleAnim != null)
        {
            scaleAnim.m_animationTime *= m_scaleAnimationSpeed;
            if (scaleAnim.m_transformType != AnimationComponent.TransformType.Absolute)
            {
                if (scaleAnim.m_transformType == AnimationComponent.TransformType.RelativeAdditive)
                {
                    scaleAnim.m_destinationScale *= scaleIntensity;
                }
                else if (scaleAnim.m_transformType == AnimationComponent.TransformType.RelativeFactor)
                {
                    scaleAnim.m_destinationScale = (scaleAnim.m_destinationScale - new Vector3(1f, 1f, 1f)) * scaleIntensity + new Vector3(1f, 1f, 1f);
                }
            }
        }

        Wobble wobbler = anim.GetComponent<Wobble>();

        if (wobbler != null)
        {
            wobbler.m_animationTime *= m_scaleAnimationSpeed;
            // Wobble has no transform-type check, so its magnitude is always multiplied by the
            // intensity.
            wobbler.m_wobbleMagnitude *= scaleIntensity;
        }

        SetTransform transformer = anim.GetComponent<SetTransform>();

        if (transformer != null)
        {
            transformer.m_animationTime *= m_scaleAnimationSpeed;
                //Transformer is Set Transform
            if (transformer.m_transformType != AnimationComponent.TransformType.Absolute)
            {
                if (transformer.m_transformType == AnimationComponent.TransformType.RelativeAdditive)
                {
                    transformer.m_destinationPosition *= scaleIntensity;
                    transformer.m_destinationRotation *= scaleIntensity;
                    transformer.m_destinationScale *= scaleIntensity;
                }
                else if (transformer.m_transformType == AnimationComponent.TransformType.RelativeFactor)
                {
                    transformer.m_destinationPosition = (transformer.m_destinationPosition - new Vector3(1f, 1f, 1f)) * scaleIntensity + new Vector3(1f, 1f, 1f);
                    transformer.m_destinationRotation = (transformer.m_destinationRotation - new Vector3(1f, 1f, 1f)) * scaleIntensity + new Vector3(1f, 1f, 1f);
                    transformer.m_destinationScale = (transformer.m_destinationScale - new Vector3(1f, 1f, 1f)) * scaleIntensity + new Vector3(1f, 1f, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Runs whenever this component is destroyed, including from Update. It restores only the parts
    /// of the parent transform whose flag is set, then destroys this GameObject.
    /// </summary>
    void OnDestroy()
    {
        if (m_returnToStartPosition)
            transform.parent.localPosition = m_startPosition;

        if (m_returnToStartRotation)
            transform.parent.localRotation = m_startRotation;
        
        if (m_returnToStartScale)
            transform.parent.localScale = m_startScale;

        if (m_disableObjectOnAnimateEnd)
            transform.parent.gameObject.SetActive(false);

        Destroy(gameObject);
    }
}
