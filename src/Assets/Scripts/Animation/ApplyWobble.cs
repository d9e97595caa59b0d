/*
 * Spawns wobble prefabs on children of a room object, chosen in Start by flags: units with health,
 * hero characters, or this object's own children. For units steered by FaceMoveDirection, it
 * disables that steering while the wobble instance exists, then restores it. It counts those
 * pending units, and Update removes the component once none are pending, which is the first frame
 * if none were found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ApplyWobble : MonoBehaviour
{

    public GameObject m_wobbleComponent;
    public GameObject m_wobbleComponentRoom;
    public bool m_resetToZeroRotation = true;

    public GameObject m_roomObject;
    public bool m_wobbleAllUnits;
    public bool m_wobbleAllHeros;
    public bool m_wobbleRoom;
    public bool m_destroyOnFinish;

    private int m_numberOfAnimations;


    void Start()
    {
        // Without an assigned room, the parent object is scanned, so this object then needs a
        // parent.
        if(m_roomObject == null)
            m_roomObject = transform.parent.gameObject;

        if (m_wobbleAllUnits)
            ApplyWobbleToAllUnits();

        if (m_wobbleAllHeros)
            ApplyWobbleToPlayerCharacters();

        if (m_wobbleRoom)
            ApplyWobbleToRoomObjects();
    }

    void Update()
    {
        if (m_numberOfAnimations <= 0 )
            Destroy(this);
    }

    /// <summary>
    /// Scans direct children only. A child is skipped when it is tagged NoWobble, when it has a
    /// disabled Collider2D, or when neither it nor its descendants carry a HealthComponent.
    /// </summary>
    public void ApplyWobbleToAllUnits()
    {
        foreach (Transform child in m_roomObject.transform)
        {
            MultiTag noWobble = child.GetComponent<MultiTag>();

            if (noWobble != null)
                if (noWobble.HasTag("NoWobble"))
                    continue;

            Collider2D col = child.GetComponent<Collider2D>();

            if (col != null)
                if (!col.enabled)
                    continue;

            HealthComponent health = child.GetComponentInChildren<HealthComponent>();

            if (health == null)
                continue;

            GameObject anim = Instantiate(m_wobbleComponent, child);

            FaceMoveDirection faceDirection = child.GetComponent<FaceMoveDirection>();

            if (faceDirection != null)
            {
                m_numberOfAnimations++;
                faceDirection.enabled = false;
                StartCoroutine(ReapplyFaceMoveDirection(anim, child));
            }
        }
    }

    /// <summary>
    /// Expects an Animator on this object, and turns it off before the room wobble is added under
    /// this transform.
    /// </summary>
    public void ApplyWobbleToRoom()
    {
        gameObject.GetComponent<Animator>().enabled = false;
        Instantiate(m_wobbleComponentRoom, transform);
    }

    /// <summary>
    /// Direct children qualify only with both a HealthComponent and a Hero somewhere in their
    /// hierarchy. These are not counted, and their facing is left untouched.
    /// </summary>
    public void ApplyWobbleToPlayerCharacters()
    {
        foreach (Transform child in m_roomObject.transform)
        {
            HealthComponent health = child.GetComponentInChildren<HealthComponent>();
            Hero hero = child.GetComponentInChildren<Hero>();

            if (health == null || hero == null)
                continue;
            
            Instantiate(m_wobbleComponent, child);
        }
    }

    /// <summary>
    /// Iterates this object's own children, not m_roomObject.
    /// </summary>
    public void ApplyWobbleToRoomObjects()
    {
        foreach (Transform child in transform)
        {
            Instantiate(m_wobbleComponent, child);
        }
    }

    public void FixUnitsFallingThroughFloor(Transform child)
    {
        Debug.Log(gameObject);
        if (child.position.z > 0)
            child.position = new Vector3(child.position.x, child.position.y, 0);
    }

    /// <summary>
    /// Waits until the wobble instance is destroyed, then re-enables facing, keeps only the z
    /// rotation and pushes a positive z back to zero. The null check covers a child destroyed in
    /// the meantime.
    /// </summary>
    IEnumerator ReapplyFaceMoveDirection(GameObject anim, Transform child)
    {
        while(anim != null)
            yield return new WaitForEndOfFrame();


        m_numberOfAnimations--;
        if (child != null)
        {
            child.GetComponent<FaceMoveDirection>().enabled = true;
            child.eulerAngles = new Vector3(0, 0, child.eulerAngles.z);

            FixUnitsFallingThroughFloor(child);
        }
    }

    IEnumerator WaitForAnimationToReappendParent(GameObject anim, Transform parentObject)
    {
        while (true)
        {
            if (anim != null)
                anim.transform.parent = parentObject;

            yield return new WaitForEndOfFrame();
        }
    }
        
}
