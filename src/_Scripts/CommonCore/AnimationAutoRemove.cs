using UnityEngine;


public class AnimationAutoRemove : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Disables the Animator on this object so it stops driving properties. Requires an Animator
    /// here.
    /// </summary>
    public void AutoRemoveAnimaton()
    {
        GetComponent<Animator>().enabled = false;
    }
}
