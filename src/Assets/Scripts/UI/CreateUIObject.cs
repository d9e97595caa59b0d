using UnityEngine;

public class CreateUIObject : MonoBehaviour {

    //Object to spawn
    public GameObject m_UIObject;

    //Target for instantiation
    public enum Target
    {
        Parent,
        Child
    }

    public Target m_target = Target.Parent;

    //Animation to play on instantiation
    public string m_animation;

    private GameObject m_spawnedObject;

    //Spawn function to be called via the On Click events on UI Element etc.
    public void ShowUIObject()
    {
        //If the object has not been spawned yet
        if (m_spawnedObject == null)
        {
            //Target the parent as the instantiation target
            if (m_target == Target.Parent)
            {
                m_spawnedObject = Instantiate(m_UIObject, this.transform.parent);
            }
            //Target the child as the instantiation target
            else
            {
                m_spawnedObject = Instantiate(m_UIObject, this.transform);
            }
            // Placed at its new parent's origin.
            m_spawnedObject.transform.localPosition = new Vector3(0, 0, 0);
        }
        //If there is an animation set
        if (m_animation != string.Empty)
        {
            m_spawnedObject.SetActive(true);
            m_spawnedObject.GetComponent<Animator>().Play(m_animation);
        }
    }
}
